/*
 * Mutes this object's audio while the game menu shows; otherwise volume follows the wiper's
 * openness.
 */
using UnityEngine;

public class WipedAudioSource : MonoBehaviour {
    void Update() {
        if (GameMenu.Instance != null && GameMenu.Instance.IsShowing) {
            audio.volume = 0f;
        } else {
            audio.volume = Wiper.Instance.Openness;
        }
    }
}
