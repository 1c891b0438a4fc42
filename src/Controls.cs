using UnityEngine;

/// <summary>
/// The player's input, read through the bindings of the game's controls configuration. Keyboard and
/// mouse, and gamepad, are both read; the last of the two to give input is the modality in use.
/// </summary>
public static class Controls
{
	/// <summary>
	/// While set, the view blurs and the player slides.
	/// </summary>
	public static bool IsDrunk;

	private static ControlsModality _lastUsedModality;

	public static ControlsModality LastUsedModality
	{
		get
		{
			return _lastUsedModality;
		}
	}

	/// <summary>
	/// x strafes right, z moves forward.
	/// </summary>
	public static Vector3 Movement
	{
		get
		{
			GameKeyboardMouseConfig keyboardMouse = Game.Instance.Config.Controls.KeyboardMouse;
			GameGamepadConfig gamepad = Game.Instance.Config.Controls.Gamepad;

			Vector3 keys = new Vector3(Key(keyboardMouse.MoveRight) - Key(keyboardMouse.MoveLeft), 0.0f, Key(keyboardMouse.MoveForward) - Key(keyboardMouse.MoveBack));
			Vector3 axes = new Vector3(Axis(gamepad.MoveRight) - Axis(gamepad.MoveLeft), 0.0f, Axis(gamepad.MoveForward) - Axis(gamepad.MoveBack));

			return Pick(keys, axes);
		}
	}

	public static Vector2 Look
	{
		get
		{
			GameKeyboardMouseConfig keyboardMouse = Game.Instance.Config.Controls.KeyboardMouse;
			GameGamepadConfig gamepad = Game.Instance.Config.Controls.Gamepad;

			Vector2 mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * keyboardMouse.LookSensitivity;

			if(keyboardMouse.InvertLookY)
				mouse.y = -mouse.y;

			Vector2 axes = new Vector2(Axis(gamepad.LookRight) - Axis(gamepad.LookLeft), Axis(gamepad.LookUp) - Axis(gamepad.LookDown)) * gamepad.LookSensitivity;

			return Pick(mouse, axes);
		}
	}

	public static bool Jumped
	{
		get
		{
			return Pressed(Game.Instance.Config.Controls.KeyboardMouse.Jump, Game.Instance.Config.Controls.Gamepad.Jump);
		}
	}

	public static bool Used
	{
		get
		{
			return Pressed(Game.Instance.Config.Controls.KeyboardMouse.Use, Game.Instance.Config.Controls.Gamepad.Use);
		}
	}

	public static bool Paused
	{
		get
		{
			return Pressed("escape", Game.Instance.Config.Controls.Gamepad.Pause);
		}
	}

	/// <summary>
	/// Escape, or the gamepad's pause button, backs out of menus.
	/// </summary>
	public static bool Canceled
	{
		get
		{
			return Pressed("escape", Game.Instance.Config.Controls.Gamepad.Pause);
		}
	}

	static float Key(string key)
	{
		return Input.GetKey(key) ? 1.0f : 0.0f;
	}

	/// <summary>
	/// The bound half of an axis; anything under the dead zone reads 0.
	/// </summary>
	static float Axis(GamepadAxisBinding binding)
	{
		float value = Input.GetAxis("joystick axis " + binding.Index) * binding.Direction;

		return value < Game.Instance.Config.Controls.Gamepad.DeadZone ? 0.0f : value;
	}

	static bool Pressed(string key, string button)
	{
		if(Input.GetKeyDown(key))
		{
			_lastUsedModality = ControlsModality.KeyboardMouse;
			return true;
		}

		if(Input.GetKeyDown(button))
		{
			_lastUsedModality = ControlsModality.Gamepad;
			return true;
		}

		return false;
	}

	static Vector3 Pick(Vector3 keyboardMouse, Vector3 gamepad)
	{
		if(keyboardMouse != Vector3.zero)
		{
			_lastUsedModality = ControlsModality.KeyboardMouse;
			return keyboardMouse;
		}

		if(gamepad != Vector3.zero)
			_lastUsedModality = ControlsModality.Gamepad;

		return gamepad;
	}
}
