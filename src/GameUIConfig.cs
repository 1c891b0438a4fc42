using UnityEngine;

/// <summary>
/// Represents the game's UI configuration.
/// </summary>
public class GameUIConfig
{
    public string Language;

    public GameUIConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the UI configuration to its default values.
    /// </summary>
    public void Reset()
    {
        // The language name is not validated here. It is broadcast on Apply and read back
        // unchanged from the config file.
        this.Language = "English";
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        // Notify all game objects the UI configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnUIConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
