using UnityEngine;

/// <summary>
/// Represents the game's Audio configuration.
/// </summary>
public class GameAudioConfig
{
    public float MasterVolume;
    public float MusicVolume;

    public GameAudioConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the Audio configuration to its default values.
    /// </summary>
    public void Reset()
    {
        this.MasterVolume = 1f;
        this.MusicVolume = 0.6f;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        // Only the master volume is applied directly. MusicVolume reaches listeners through the
        // broadcast below.
        AudioListener.volume = this.MasterVolume;

        // Notify all game objects the audio configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnAudioConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
