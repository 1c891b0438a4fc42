/*
 * Runs the opening tutorial as one coroutine that shows the look, move, jump and pause prompts in
 * turn. Update accumulates absolute look and movement input and notes when the player stands on a
 * tile higher than the spawn point. The coroutine polls these values to decide when each prompt
 * has been learned, and all coroutines stop once the level begins stopping.
 */
using System.Collections;

using UnityEngine;

public class TutorialInstructions : MonoBehaviour
{
    void Start()
    {
        StartCoroutine("ShowInstructionsAsync");
    }

    void Update()
    {
        if (Level.Instance.State == LevelState.Stopping ||
            Level.Instance.State == LevelState.Stopped)
        {
            StopAllCoroutines();
        }

        if (Player.Instance != null)
        {
            _totalLookX += Mathf.Abs(Controls.Look.x);
            _totalLookY += Mathf.Abs(Controls.Look.y);
            _totalMoveX += Mathf.Abs(Controls.Movement.x);
            _totalMoveZ += Mathf.Abs(Controls.Movement.z);

            Tile currentTile = Player.Instance.CurrentTile;

            if (currentTile != null)
            {
                if (currentTile.transform.position.y > LevelSpawn.Instance.transform.position.y)
                {
                    _reachedHigherPlatform = true;
                }
            }
        }
    }

    private IEnumerator ShowInstructionsAsync()
    {
        yield return new WaitForSeconds(4.5f);

        HUD.Instance.ShowInstructions("look");

        yield return new WaitForSeconds(2.5f);

        // After at least 2.5 s on screen, the look prompt ends when both look totals pass their
        // thresholds, when both movement totals pass theirs, or when a higher platform is reached.
        while ((_totalLookX <= 75.0f || _totalLookY <= 25.0f) &&
                (_totalMoveX <= 3.0f || _totalMoveZ <= 3.0f) &&
                !_reachedHigherPlatform)
        {
            yield return null;
        }

        HUD.Instance.HideInstructions();

        // The 0.15 s gap lets the hide animation, which takes about 0.1 s, finish before the next
        // prompt grows.
        yield return new WaitForSeconds(0.15f);

        HUD.Instance.ShowInstructions("move");

        yield return new WaitForSeconds(2.5f);

        // The totals keep counting from the start, so movement done during the look prompt can end
        // this prompt right after its 2.5 s minimum.
        while (_totalMoveX <= 3.0f || _totalMoveZ <= 3.0f)
        {
            if (_reachedHigherPlatform)
                break;

            yield return null;
        }

        HUD.Instance.HideInstructions();

        yield return new WaitForSeconds(0.15f);

        HUD.Instance.ShowInstructions("jump");

        yield return new WaitForSeconds(2.5f);

        while (!_reachedHigherPlatform)
        {
            yield return null;
        }

        HUD.Instance.HideInstructions();

        yield return new WaitForSeconds(0.15f);

        HUD.Instance.ShowInstructions("pause");

        yield return new WaitForSeconds(4.0f);

        HUD.Instance.HideInstructions();
    }

    private float _totalLookX = 0.0f;
    private float _totalLookY = 0.0f;
    private float _totalMoveX = 0.0f;
    private float _totalMoveZ = 0.0f;
    private bool _reachedHigherPlatform = false;

}
