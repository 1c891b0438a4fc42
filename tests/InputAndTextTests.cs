/*
 * Checks Localizer's text lookups, and how Controls turns raw key, mouse and joystick input from
 * Host into movement, look, jump and pause values under the configured bindings. It also checks
 * how Controls tracks which device was used last.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Localizer's lookups, and Controls reading input through the configured bindings.
/// </summary>
public class InputAndTextTests : GameTest
{
    [Fact]
    public void LocalizerFindsEnglishTextFallsBackAndNamesInputs()
    {
        Driver.Start();

        Assert.Equal("Look", Localizer.GetString("popup.look"));
        // An unknown key comes back unchanged.
        Assert.Equal("no.such.key", Localizer.GetString("no.such.key"));
        Assert.Equal("Left Mouse Button", Localizer.GetFriendlyInputString("mouse 0"));
        Assert.Equal("SPACE", Localizer.GetFriendlyInputString("space"));

        Game.Instance.Config.UI.Language = "Dutch";
        // With the language set to Dutch, this key still reads as the English text.
        Assert.Equal("Jump", Localizer.GetString("popup.jump"));
    }

    [Fact]
    public void KeyboardBindingsDriveMovementJumpAndLook()
    {
        Driver.Start();
        GameKeyboardMouseConfig keys = Game.Instance.Config.Controls.KeyboardMouse;

        Host.SetKey("w", true);
        Host.SetKey("a", true);
        Host.SetKey("space", true);
        Host.SetAxis("Mouse X", 0.5f);
        Host.SetAxis("Mouse Y", 0.2f);
        Host.Frame();

        // A gives -1 on x and W gives +1 on z, unnormalised. Look is the raw axes times 5 here:
        // 0.5 gives 2.5 and 0.2 gives 1.
        Assert.Equal(new Vector3(-1, 0, 1), Controls.Movement);
        Assert.True(Controls.Jumped);
        Assert.Equal(new Vector2(2.5f, 1f), Controls.Look);
        Assert.Equal(ControlsModality.KeyboardMouse, Controls.LastUsedModality);

        Host.Frame();
        // Jumped holds only on the frame the key went down, although space is still held.
        Assert.False(Controls.Jumped);

        keys.MoveForward = "up";
        keys.InvertLookY = true;
        // Rebinding and inversion take effect at once, without a frame. A newly pressed key only
        // reads after Host.Frame.
        Assert.Equal(new Vector3(-1, 0, 0), Controls.Movement);
        Assert.Equal(new Vector2(2.5f, -1f), Controls.Look);
        Host.SetKey("up", true);
        Assert.Equal(new Vector3(-1, 0, 0), Controls.Movement);
        Host.Frame();
        Assert.Equal(new Vector3(-1, 0, 1), Controls.Movement);
    }

    [Fact]
    public void GamepadAxesUnderTheDeadZoneReadZeroAndTheLastDeviceUsedIsTheModality()
    {
        Driver.Start();

        Host.SetAxis("joystick axis 2", -0.1f);
        Host.Frame();
        // A value of -0.1 falls inside the dead zone, while -0.8 passes straight through onto z.
        Assert.Equal(Vector3.zero, Controls.Movement);

        Host.SetAxis("joystick axis 2", -0.8f);
        Host.Frame();
        Assert.Equal(new Vector3(0, 0, -0.8f), Controls.Movement);
        Assert.Equal(ControlsModality.Gamepad, Controls.LastUsedModality);

        Host.SetKey("joystick button 9", true);
        Host.Frame();
        // Joystick button 9 counts as both pause and cancel.
        Assert.True(Controls.Paused);
        Assert.True(Controls.Canceled);

        Host.SetAxis("joystick axis 2", 0f);
        Host.SetKey("d", true);
        Host.Frame();
        Assert.Equal(new Vector3(1, 0, 0), Controls.Movement);
        Assert.Equal(ControlsModality.KeyboardMouse, Controls.LastUsedModality);
    }
}
