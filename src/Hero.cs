/*
 * Animates the body image by looping through the first four walk sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hero : MonoBehaviour
{
    public Image Body;
    public Sprite[] WalkSprites;

    private void Update()
    {
        Body.sprite = WalkSprites[_walkSpriteIndex];
        _walkSpriteTimeBuffer += Time.deltaTime;

        // Advances one sprite per 0.1 s and catches up after long frames: a 0.25 s frame advances
        // two sprites and carries 0.05 s over.
        while (_walkSpriteTimeBuffer > 0.1f)
        {
            _walkSpriteTimeBuffer -= 0.1f;
            _walkSpriteIndex = (_walkSpriteIndex + 1) % 4;
        }
    }

    float _walkSpriteTimeBuffer;
    int _walkSpriteIndex;
}
