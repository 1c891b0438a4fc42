using UnityEngine;

/// <summary>
/// Represents the game's keyboard mouse configuration.
/// </summary>
public class GameKeyboardMouseConfig
{
    /// <summary>
    /// Gets or sets the key assigned to move forward.
    /// </summary>
    public string MoveForward;

    /// <summary>
    /// Gets or sets the key assigned to move back.
    /// </summary>
    public string MoveBack;

    /// <summary>
    /// Gets or sets the key assigned to move left.
    /// </summary>
    public string MoveLeft;

    /// <summary>
    /// Gets or sets the key assigned to move right.
    /// </summary>
    public string MoveRight;

    /// <summary>
    /// Gets or sets the key assigned to jump.
    /// </summary>
    public string Jump;

    /// <summary>
    /// Gets or sets the key assigned to use (interact with the world).
    /// </summary>
    public string Use;

    /// <summary>
    /// Gets or sets the look sensitivity.
    /// </summary>
    public float LookSensitivity;

    /// <summary>
    /// Gets a value indicating whether to invert the Y axis when looking.
    /// </summary>
    public  bool InvertLookY;

    public GameKeyboardMouseConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the keyboard mouse configuration to its default values.
    /// </summary>
    public void Reset()
    {
        // Bindings are Unity input key names held as text, such as "space" or "mouse 0". They are
        // written to and read from the config file unchanged.
        this.MoveForward = "w";
        this.MoveBack = "s";
        this.MoveLeft = "a";
        this.MoveRight = "d";
        this.Jump = "space";
        this.Use = "mouse 0";
        // The keyboard and the gamepad share the same default sensitivity of 5.
        this.LookSensitivity = 5f;
        this.InvertLookY = false;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        // Notify all game objects the keyboard mouse configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        // The broadcast reaches active objects only.
        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnKeyboardMouseConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
