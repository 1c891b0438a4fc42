using UnityEngine;

public class WipedAudioSource : MonoBehaviour {
    void Update() {
        // The menu mutes outright; only the transition fades.
        if (GameMenu.Instance != null && GameMenu.Instance.IsShowing) {
            audio.volume = 0f;
        } else if (Wiper.Instance.Openness < 1f) {
            // Min only lowers the volume, so it stays at the lowest openness reached and is never
            // raised back here.
            audio.volume = Mathf.Min(audio.volume, Wiper.Instance.Openness);
        }
    }
}
