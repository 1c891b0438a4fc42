using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Represents a gamepad axis binding.
/// </summary>
public class GamepadAxisBinding
{
    public int Index;
    /// <summary>
    /// Direction defaults to positive when only Index is set.
    /// </summary>
    public int Direction = 1;

    /// <summary>
    /// The format is an axis index followed by a sign: "2+" gives Index 2 and Direction 1, and "3-"
    /// gives Index 3 and Direction -1. Any last character other than '+' counts as negative. A
    /// string shorter than two characters throws.
    /// </summary>
    public static GamepadAxisBinding Parse(string s)
    {
        return new GamepadAxisBinding
        {
            Index = int.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture),
            Direction = s[s.Length - 1] == '+' ? 1 : -1
        };
    }

    public override string ToString()
    {
        // This is the inverse of Parse: Index 4 with Direction -1 gives "4-". Direction 0 is also
        // written with "-".
        return string.Empty + this.Index + (this.Direction > 0 ? "+" : "-");
    }
}

/// <summary>
/// Represents the game's gamepad configuration.
/// </summary>
public class GameGamepadConfig
{
    /// <summary>
    /// Gets or sets the axis assigned to move forward.
    /// </summary>
    public GamepadAxisBinding MoveForward;

    /// <summary>
    /// Gets or sets the axis assigned to move back.
    /// </summary>
    public GamepadAxisBinding MoveBack;

    /// <summary>
    /// Gets or sets the axis assigned to move right.
    /// </summary>
    public GamepadAxisBinding MoveRight;

    /// <summary>
    /// Gets or sets the axis assigned to move left.
    /// </summary>
    public GamepadAxisBinding MoveLeft;

    /// <summary>
    /// Gets or sets the axis assigned to look up.
    /// </summary>
    public GamepadAxisBinding LookUp;

    /// <summary>
    /// Gets or sets the axis assigned to look down.
    /// </summary>
    public GamepadAxisBinding LookDown;

    /// <summary>
    /// Gets or sets the axis assigned to look right.
    /// </summary>
    public GamepadAxisBinding LookRight;

    /// <summary>
    /// Gets or sets the axis assigned to look left.
    /// </summary>
    public GamepadAxisBinding LookLeft;

    /// <summary>
    /// Gets or sets the button assigned to jump.
    /// </summary>
    public string Jump;

    /// <summary>
    /// Gets or sets the button assigned to use (interact with the world).
    /// </summary>
    public string Use;

    /// <summary>
    /// Gets or sets the button assigned to pause.
    /// </summary>
    public string Pause;

    /// <summary>
    /// Gets or sets the look sensitivity.
    /// </summary>
    public float LookSensitivity;

    /// <summary>
    /// Gets or sets the dead zone of all axes.
    /// </summary>
    public float DeadZone;

    public GameGamepadConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the gamepad configuration to its default values.
    /// </summary>
    public void Reset()
    {
        // Each axis serves two bindings of opposite sign, one for each direction.
        this.MoveForward = new GamepadAxisBinding { Index = 2, Direction = +1 };
        this.MoveBack    = new GamepadAxisBinding { Index = 2, Direction = -1 };
        this.MoveRight   = new GamepadAxisBinding { Index = 1, Direction = +1 };
        this.MoveLeft    = new GamepadAxisBinding { Index = 1, Direction = -1 };
        this.LookUp      = new GamepadAxisBinding { Index = 4, Direction = +1 };
        this.LookDown    = new GamepadAxisBinding { Index = 4, Direction = -1 };
        this.LookRight   = new GamepadAxisBinding { Index = 3, Direction = +1 };
        this.LookLeft    = new GamepadAxisBinding { Index = 3, Direction = -1 };

        this.Jump = "joystick button 1";
        this.Use = "joystick button 0";
        this.Pause = "joystick button 9";

        this.LookSensitivity = 5f;
        // DeadZone applies to all axes. Load keeps 0.2 when the key is absent.
        this.DeadZone = 0.2f;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        // Notify all game objects the gamepad configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnGamepadConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
