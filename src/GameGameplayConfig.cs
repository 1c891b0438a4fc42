using UnityEngine;

/// <summary>
/// Represents the game's gameplay configuration.
/// </summary>
public class GameGameplayConfig
{
    /// <summary>
    /// Determines whether the player's view is moved up and down, as they walk, or not.
    /// </summary>
    public bool HeadBobbing;

    /// <summary>
    /// Determines whether the user needs to jump only once, or if they can jump
    /// whenever they want.
    /// </summary>
    public bool AutoJump;

    /// <summary>
    /// Determines whether the player's current action counter is shown or not.
    /// </summary>
    public bool ShowActions;

    /// <summary>
    /// Determines whether the game is played for speedrunning or normal gameplay.
    /// </summary>
    public bool Speedrunner;

    /// <summary>
    /// Creates a GameGameplayConfig in its default state.
    /// </summary>
    public GameGameplayConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the gameplay configuration to their default values.
    /// </summary>
    public void Reset()
    {
        // ShowActions and Speedrunner keep these defaults when a config file lacks them.
        // HeadBobbing and AutoJump are required keys.
        this.HeadBobbing = true;
        this.AutoJump = false;
        this.ShowActions = false;
        this.Speedrunner = false;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        // Notify all game objects the gameplay configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            // Game.StartAsync calls this after the menu or the test level has been requested, so
            // objects present at that moment receive it.
            go.SendMessage("OnGameplayConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
