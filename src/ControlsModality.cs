/// <summary>
/// Input method choices: keyboard with mouse, or gamepad.
/// </summary>
public enum ControlsModality
{
    KeyboardMouse,
    Gamepad
}
