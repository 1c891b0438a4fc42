using System.Linq;
using UnityEngine;

/// <summary>
/// Represents the game's video configuration.
/// </summary>
public class GameVideoConfig
{
    public bool FullScreen;
    public Resolution Resolution;
    public GameAdvancedVideoConfig Advanced;

    public GameVideoConfig()
    {
        this.Advanced = new GameAdvancedVideoConfig();

        this.Reset();
    }

    /// <summary>
    /// Resets the video configuration to its default values.
    /// </summary>
    public void Reset()
    {
        // The default is the last entry of ScreenHelper.ValidResolutions. Last throws if that list
        // is empty.
        this.Resolution = ScreenHelper.ValidResolutions.Last();
        this.FullScreen = true;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        Screen.SetResolution(this.Resolution.width, this.Resolution.height, this.FullScreen, this.Resolution.refreshRate);
        Screen.SetResolution(this.Resolution.width, this.Resolution.height, this.FullScreen, this.Resolution.refreshRate);

        // Notify all game objects the video configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        // FindObjectsOfType returns active objects only, so inactive ones miss this message.
        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnVideoConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
