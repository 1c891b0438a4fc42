/// <summary>
/// Represents the game's controls configuration.
/// </summary>
public class GameControlsConfig
{
    /// <summary>
    /// The configuration for the keyboard and mouse.
    /// </summary>
    public GameKeyboardMouseConfig KeyboardMouse = new GameKeyboardMouseConfig();

    /// <summary>
    /// The configuration for the gamepad.
    /// </summary>
    public GameGamepadConfig Gamepad = new GameGamepadConfig();
}
