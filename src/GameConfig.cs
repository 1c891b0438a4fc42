/// <summary>
/// Represents the game's configuration.
/// </summary>
public class GameConfig
{
    /// <summary>
    /// The GameConfig's video configuration.
    /// </summary>
    public GameVideoConfig Video = new GameVideoConfig();

    /// <summary>
    /// The GameConfig's audio configuration.
    /// </summary>
    public GameAudioConfig Audio = new GameAudioConfig();

    /// <summary>
    /// The GameConfig's controls configuration.
    /// </summary>
    public GameControlsConfig Controls = new GameControlsConfig();

    /// <summary>
    /// The GameConfig's gameplay configuration.
    /// </summary>
    public GameGameplayConfig Gameplay = new GameGameplayConfig();

    /// <summary>
    /// The GameConfig's UI configuration.
    /// </summary>
    public GameUIConfig UI = new GameUIConfig();

    /// <summary>
    /// Loads the configuration.
    /// </summary>
    public void Load()
    {
        // Load the file contents.
        var configPath = Game.Instance.ConfigPath;

        // Load needs Game.Instance to be set already; Game.Awake assigns it before calling Load.
        // With no file at the path, Save writes the values each sub-config got from its
        // constructor's Reset, so the next run takes the parse branch instead.
        if (!System.IO.File.Exists(configPath))
        {
            // Create a default config file.
            this.Save();
        }
        else
        {
            // Any exception thrown inside this block is answered by Save. Fields assigned before
            // the failing line keep their loaded values, and later ones keep their defaults, so
            // the rewritten file holds a mix of both.
            try
            {
                // Each section below is looked up by name, so the order of keys in the file does
                // not matter.
                var file = UJeli.Load(configPath);

                // Video
                var videoNode = file["Video"];

                // Resolution
                var resolutionNode = videoNode["Resolution"];
                // Resolution is a Unity struct held in a field, so these writes change the stored
                // value in place. If Video.Resolution became a property, these member assignments
                // would no longer compile.
                this.Video.Resolution.width = resolutionNode["Width"].IntValue;
                this.Video.Resolution.height = resolutionNode["Height"].IntValue;
                this.Video.Resolution.refreshRate = resolutionNode["RefreshRate"].IntValue;

                // Full screen
                this.Video.FullScreen = videoNode["FullScreen"].BoolValue;

                // Advanced
                var advancedVideoNode = videoNode["Advanced"];

                // The value is only stored here. GameAdvancedVideoConfig.Apply later hands it to
                // QualitySettings.antiAliasing, and VerticalSync becomes a vSyncCount of 1 or 0.
                this.Video.Advanced.Antialiasing = advancedVideoNode["Antialiasing"].IntValue;
                this.Video.Advanced.VerticalSync = advancedVideoNode["VerticalSync"].BoolValue;
                this.Video.Advanced.Soften = advancedVideoNode["Soften"].BoolValue;
                this.Video.Advanced.Vignette = advancedVideoNode["Vignette"].BoolValue;
                this.Video.Advanced.BlurEdges = advancedVideoNode["BlurEdges"].BoolValue;
                this.Video.Advanced.ColorSchemeIndex = advancedVideoNode["ColorSchemeIndex"].IntValue;

                // FieldOfView is optional. A file without it keeps the default of 70 from Reset
                // instead of falling into the catch block. Save always writes it back.
                if (advancedVideoNode.HasChild("FieldOfView"))
                {
                    this.Video.Advanced.FieldOfView = advancedVideoNode["FieldOfView"].FloatValue;
                }


                // Audio
                var audioNode = file["Audio"];
                // MasterVolume is later passed to AudioListener.volume by GameAudioConfig.Apply.
                // MusicVolume is only sent to listeners through the OnAudioConfigApplied message.
                this.Audio.MasterVolume = audioNode["MasterVolume"].FloatValue;
                this.Audio.MusicVolume = audioNode["MusicVolume"].FloatValue;

                // Controls
                var controlsNode = file["Controls"];

                // KeyboardMouse
                var keyboardMouseNode = controlsNode["KeyboardMouse"];

                // Keyboard bindings are kept as plain strings, such as the defaults "w", "space"
                // and "mouse 0". No check is made that a key name is valid.
                this.Controls.KeyboardMouse.MoveForward = keyboardMouseNode["MoveForward"].Value;
                this.Controls.KeyboardMouse.MoveBack = keyboardMouseNode["MoveBack"].Value;
                this.Controls.KeyboardMouse.MoveLeft = keyboardMouseNode["MoveLeft"].Value;
                this.Controls.KeyboardMouse.MoveRight = keyboardMouseNode["MoveRight"].Value;
                this.Controls.KeyboardMouse.Jump = keyboardMouseNode["Jump"].Value;
                this.Controls.KeyboardMouse.Use = keyboardMouseNode["Use"].Value;
                this.Controls.KeyboardMouse.LookSensitivity = keyboardMouseNode["LookSensitivity"].FloatValue;
                this.Controls.KeyboardMouse.InvertLookY = keyboardMouseNode["InvertLookY"].BoolValue;

                // Gamepad
                var gamepadNode = controlsNode["Gamepad"];

                // Parse splits the last character off as the direction. For example, "2+" gives
                // Index 2 and Direction 1, and "4-" gives Index 4 and Direction -1. An empty value
                // makes Substring throw, which sends control to the catch block.
                this.Controls.Gamepad.MoveForward = GamepadAxisBinding.Parse(gamepadNode["MoveForward"].Value);
                this.Controls.Gamepad.MoveBack = GamepadAxisBinding.Parse(gamepadNode["MoveBack"].Value);
                this.Controls.Gamepad.MoveRight = GamepadAxisBinding.Parse(gamepadNode["MoveRight"].Value);
                this.Controls.Gamepad.MoveLeft = GamepadAxisBinding.Parse(gamepadNode["MoveLeft"].Value);
                this.Controls.Gamepad.LookUp = GamepadAxisBinding.Parse(gamepadNode["LookUp"].Value);
                this.Controls.Gamepad.LookDown = GamepadAxisBinding.Parse(gamepadNode["LookDown"].Value);
                this.Controls.Gamepad.LookRight = GamepadAxisBinding.Parse(gamepadNode["LookRight"].Value);
                this.Controls.Gamepad.LookLeft = GamepadAxisBinding.Parse(gamepadNode["LookLeft"].Value);
                // Gamepad buttons stay as raw strings, like the default "joystick button 1". Only
                // the eight axes go through GamepadAxisBinding.Parse.
                this.Controls.Gamepad.Jump = gamepadNode["Jump"].Value;
                this.Controls.Gamepad.Use = gamepadNode["Use"].Value;
                this.Controls.Gamepad.Pause = gamepadNode["Pause"].Value;
                this.Controls.Gamepad.LookSensitivity = gamepadNode["LookSensitivity"].FloatValue;

                // DeadZone is optional. When it is missing, the default of 0.2 from
                // GameGamepadConfig.Reset stays in place.
                if (gamepadNode.HasChild("DeadZone"))
                {
                    this.Controls.Gamepad.DeadZone = gamepadNode["DeadZone"].FloatValue;
                }

                // Gameplay
                var gameplayNode = file["Gameplay"];

                this.Gameplay.HeadBobbing = gameplayNode["HeadBobbing"].BoolValue;
                this.Gameplay.AutoJump = gameplayNode["AutoJump"].BoolValue;

                // ShowActions and Speedrunner are both optional. A missing key leaves the false
                // default set by GameGameplayConfig.Reset, while HeadBobbing and AutoJump above
                // are required.
                if (gameplayNode.HasChild("ShowActions"))
                {
                    this.Gameplay.ShowActions = gameplayNode["ShowActions"].BoolValue;
                }

                if (gameplayNode.HasChild("Speedrunner"))
                {
                    this.Gameplay.Speedrunner = gameplayNode["Speedrunner"].BoolValue;
                }

                // UI
                var uiNode = file["UI"];

                // Language is stored as read, with "English" as the Reset default. It takes effect
                // only when GameUIConfig.Apply broadcasts OnUIConfigApplied.
                this.UI.Language = uiNode["Language"].Value;
            }
            catch
            {
                // Errors are common when a new version of the game comes along
                // that requires more configuration options. This will simply reset the
                // config file when this happens.
                this.Save();
            }
        }
    }

    /// <summary>
    /// Saves the configuration.
    /// </summary>
    public void Save()
    {
        // This is the same path Load reads. It is Application.dataPath plus the file name on the
        // OSX player, and a bare file name, relative to the working folder, on every other
        // platform.
        var configPath = Game.Instance.ConfigPath;

        // A new tree is built on every call, so each key is written each time, including the ones
        // Load treats as optional.
        var file = new UJeli();

        // Video
        var videoNode = file.AddChild("Video");

        //   - Resolution
        var resolutionNode = videoNode.AddChild("Resolution");
        // The current Resolution is saved even when it came from defaults, for example the last
        // entry of ScreenHelper.ValidResolutions chosen by GameVideoConfig.Reset.
        resolutionNode.AddChild("Width", this.Video.Resolution.width);
        resolutionNode.AddChild("Height", this.Video.Resolution.height);
        resolutionNode.AddChild("RefreshRate", this.Video.Resolution.refreshRate);

        // - Full Screen
        videoNode.AddChild("FullScreen", this.Video.FullScreen);

        //   - Advanced
        var advancedVideoNode = videoNode.AddChild("Advanced");

        advancedVideoNode.AddChild("Antialiasing", this.Video.Advanced.Antialiasing);
        advancedVideoNode.AddChild("VerticalSync", this.Video.Advanced.VerticalSync);
        advancedVideoNode.AddChild("Soften", this.Video.Advanced.Soften);
        advancedVideoNode.AddChild("Vignette", this.Video.Advanced.Vignette);
        advancedVideoNode.AddChild("BlurEdges", this.Video.Advanced.BlurEdges);
        advancedVideoNode.AddChild("ColorSchemeIndex", this.Video.Advanced.ColorSchemeIndex);
        advancedVideoNode.AddChild("FieldOfView", this.Video.Advanced.FieldOfView);

        // Audio
        var audioNode = file.AddChild("Audio");

        audioNode.AddChild("MasterVolume", this.Audio.MasterVolume);
        audioNode.AddChild("MusicVolume", this.Audio.MusicVolume);

        // Controls
        var controlsNode = file.AddChild("Controls");

        //   - KeyboardMouse
        var keyboardMouseNode = controlsNode.AddChild("KeyboardMouse");

        keyboardMouseNode.AddChild("MoveForward", this.Controls.KeyboardMouse.MoveForward);
        keyboardMouseNode.AddChild("MoveBack", this.Controls.KeyboardMouse.MoveBack);
        keyboardMouseNode.AddChild("MoveLeft", this.Controls.KeyboardMouse.MoveLeft);
        keyboardMouseNode.AddChild("MoveRight", this.Controls.KeyboardMouse.MoveRight);
        keyboardMouseNode.AddChild("Jump", this.Controls.KeyboardMouse.Jump);
        keyboardMouseNode.AddChild("Use", this.Controls.KeyboardMouse.Use);
        keyboardMouseNode.AddChild("LookSensitivity", this.Controls.KeyboardMouse.LookSensitivity);
        keyboardMouseNode.AddChild("InvertLookY", this.Controls.KeyboardMouse.InvertLookY);

        //   - Gamepad
        var gamepadNode = controlsNode.AddChild("Gamepad");

        // Bindings are written here in a different order than Load reads them, which is harmless
        // because lookups go by name. Load expects each one as an index followed by "+" or "-",
        // the form GamepadAxisBinding.ToString produces.
        gamepadNode.AddChild("MoveForward", this.Controls.Gamepad.MoveForward);
        gamepadNode.AddChild("MoveBack", this.Controls.Gamepad.MoveBack);
        gamepadNode.AddChild("MoveLeft", this.Controls.Gamepad.MoveLeft);
        gamepadNode.AddChild("MoveRight", this.Controls.Gamepad.MoveRight);
        gamepadNode.AddChild("LookUp", this.Controls.Gamepad.LookUp);
        gamepadNode.AddChild("LookDown", this.Controls.Gamepad.LookDown);
        gamepadNode.AddChild("LookLeft", this.Controls.Gamepad.LookLeft);
        gamepadNode.AddChild("LookRight", this.Controls.Gamepad.LookRight);
        gamepadNode.AddChild("Jump", this.Controls.Gamepad.Jump);
        gamepadNode.AddChild("Use", this.Controls.Gamepad.Use);
        gamepadNode.AddChild("Pause", this.Controls.Gamepad.Pause);
        gamepadNode.AddChild("LookSensitivity", this.Controls.Gamepad.LookSensitivity);
        gamepadNode.AddChild("DeadZone", this.Controls.Gamepad.DeadZone);

        // Gameplay
        var gameplayNode = file.AddChild("Gameplay");

        // All four gameplay flags are written, so a file saved here passes every HasChild check in
        // Load.
        gameplayNode.AddChild("HeadBobbing", this.Gameplay.HeadBobbing);
        gameplayNode.AddChild("AutoJump", this.Gameplay.AutoJump);
        gameplayNode.AddChild("ShowActions", this.Gameplay.ShowActions);
        gameplayNode.AddChild("Speedrunner", this.Gameplay.Speedrunner);

        // UI
        var uiNode = file.AddChild("UI");

        // The UI section is the last one built. The whole tree is written to disk in one step only
        // after every section is added.
        uiNode.AddChild("Language",this.UI.Language);

        // Save the file.
        file.Save(configPath);
    }
}
