/// <summary>
/// Represents the game's configuration.
/// </summary>
public class GameConfig
{
    /// <summary>
    /// TheGameConfig's video configuration.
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

        // A missing file is created from the defaults set by the constructors.
        if (!System.IO.File.Exists(configPath))
        {
            // Create a default config file.
            this.Save();
        }
        else
        {
            try
            {
                // Any missing key or unparsable value jumps to the catch. Fields assigned before
                // that point keep the loaded values, the rest keep their defaults, and the file is
                // rewritten from that mix.
                var games = UJeli.Load(configPath);

                // Video
                var videoGames = games["Video"];

                // Resolution
                var resolutionGames = videoGames["Resolution"];
                this.Video.Resolution.width = resolutionGames["Width"].IntValue;
                this.Video.Resolution.height = resolutionGames["Height"].IntValue;
                this.Video.Resolution.refreshRate = resolutionGames["RefreshRate"].IntValue;

                // Full screen
                this.Video.FullScreen = videoGames["FullScreen"].BoolValue;

                // Advanced
                var advancedVideoGames = videoGames["Advanced"];

                this.Video.Advanced.Antialiasing = advancedVideoGames["Antialiasing"].IntValue;
                this.Video.Advanced.VerticalSync = advancedVideoGames["VerticalSync"].BoolValue;
                this.Video.Advanced.Soften = advancedVideoGames["Soften"].BoolValue;
                this.Video.Advanced.Vignette = advancedVideoGames["Vignette"].BoolValue;
                this.Video.Advanced.BlurEdges = advancedVideoGames["BlurEdges"].BoolValue;
                this.Video.Advanced.ColorSchemeIndex = advancedVideoGames["ColorSchemeIndex"].IntValue;

                // FieldOfView, DeadZone, ShowActions and Speedrunner are optional. When absent,
                // their defaults stay, so files lacking them still load. Every other key is
                // required.
                if (advancedVideoGames.HasChild("FieldOfView"))
                {
                    this.Video.Advanced.FieldOfView = advancedVideoGames["FieldOfView"].FloatValue;
                }


                // Audio
                var audioGames = games["Audio"];
                // MasterVolume later goes straight to AudioListener.volume. MusicVolume reaches
                // objects only through the audio broadcast.
                this.Audio.MasterVolume = audioGames["MasterVolume"].FloatValue;
                this.Audio.MusicVolume = audioGames["MusicVolume"].FloatValue;

                // Controls
                var controlsGames = games["Controls"];

                // KeyboardMouse
                var keyboardMouseGames = controlsGames["KeyboardMouse"];

                this.Controls.KeyboardMouse.MoveForward = keyboardMouseGames["MoveForward"].Value;
                this.Controls.KeyboardMouse.MoveBack = keyboardMouseGames["MoveBack"].Value;
                this.Controls.KeyboardMouse.MoveLeft = keyboardMouseGames["MoveLeft"].Value;
                this.Controls.KeyboardMouse.MoveRight = keyboardMouseGames["MoveRight"].Value;
                this.Controls.KeyboardMouse.Jump = keyboardMouseGames["Jump"].Value;
                this.Controls.KeyboardMouse.Use = keyboardMouseGames["Use"].Value;
                this.Controls.KeyboardMouse.LookSensitivity = keyboardMouseGames["LookSensitivity"].FloatValue;
                this.Controls.KeyboardMouse.InvertLookY = keyboardMouseGames["InvertLookY"].BoolValue;

                // Gamepad
                var gamepadGames = controlsGames["Gamepad"];

                // Axis bindings are stored as an axis index followed by '+' or '-', and read back
                // with GamepadAxisBinding.Parse.
                this.Controls.Gamepad.MoveForward = GamepadAxisBinding.Parse(gamepadGames["MoveForward"].Value);
                this.Controls.Gamepad.MoveBack = GamepadAxisBinding.Parse(gamepadGames["MoveBack"].Value);
                this.Controls.Gamepad.MoveRight = GamepadAxisBinding.Parse(gamepadGames["MoveRight"].Value);
                this.Controls.Gamepad.MoveLeft = GamepadAxisBinding.Parse(gamepadGames["MoveLeft"].Value);
                this.Controls.Gamepad.LookUp = GamepadAxisBinding.Parse(gamepadGames["LookUp"].Value);
                this.Controls.Gamepad.LookDown = GamepadAxisBinding.Parse(gamepadGames["LookDown"].Value);
                this.Controls.Gamepad.LookRight = GamepadAxisBinding.Parse(gamepadGames["LookRight"].Value);
                this.Controls.Gamepad.LookLeft = GamepadAxisBinding.Parse(gamepadGames["LookLeft"].Value);
                this.Controls.Gamepad.Jump = gamepadGames["Jump"].Value;
                this.Controls.Gamepad.Use = gamepadGames["Use"].Value;
                this.Controls.Gamepad.Pause = gamepadGames["Pause"].Value;
                this.Controls.Gamepad.LookSensitivity = gamepadGames["LookSensitivity"].FloatValue;

                if (gamepadGames.HasChild("DeadZone"))
                {
                    this.Controls.Gamepad.DeadZone = gamepadGames["DeadZone"].FloatValue;
                }

                // Gameplay
                var gameplayGames = games["Gameplay"];

                this.Gameplay.HeadBobbing = gameplayGames["HeadBobbing"].BoolValue;
                this.Gameplay.AutoJump = gameplayGames["AutoJump"].BoolValue;

                if (gameplayGames.HasChild("ShowActions"))
                {
                    this.Gameplay.ShowActions = gameplayGames["ShowActions"].BoolValue;
                }

                if (gameplayGames.HasChild("Speedrunner"))
                {
                    this.Gameplay.Speedrunner = gameplayGames["Speedrunner"].BoolValue;
                }

                // UI
                var uiGames = games["UI"];

                this.UI.Language = uiGames["Language"].Value;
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
        // Every key is written, the optional ones included, so a file written here carries all the
        // keys Load reads. Key names must match those read in Load.
        var configPath = Game.Instance.ConfigPath;

        // A new tree is built from the current values only, so nothing from the existing file is
        // kept.
        var file = new UJeli();

        // Video
        var videoGames = file.AddChild("Video");

        //   - Resolution
        var resolutionGames = videoGames.AddChild("Resolution");
        // Resolution is a Unity struct, so its three fields are written separately and reassembled
        // in Load.
        resolutionGames.AddChild("Width", this.Video.Resolution.width);
        resolutionGames.AddChild("Height", this.Video.Resolution.height);
        resolutionGames.AddChild("RefreshRate", this.Video.Resolution.refreshRate);

        // - Full Screen
        videoGames.AddChild("FullScreen", this.Video.FullScreen);

        //   - Advanced
        var advancedVideoGames = videoGames.AddChild("Advanced");

        advancedVideoGames.AddChild("Antialiasing", this.Video.Advanced.Antialiasing);
        advancedVideoGames.AddChild("VerticalSync", this.Video.Advanced.VerticalSync);
        advancedVideoGames.AddChild("Soften", this.Video.Advanced.Soften);
        advancedVideoGames.AddChild("Vignette", this.Video.Advanced.Vignette);
        advancedVideoGames.AddChild("BlurEdges", this.Video.Advanced.BlurEdges);
        advancedVideoGames.AddChild("ColorSchemeIndex", this.Video.Advanced.ColorSchemeIndex);
        advancedVideoGames.AddChild("FieldOfView", this.Video.Advanced.FieldOfView);

        // Audio
        var audioGames = file.AddChild("Audio");

        audioGames.AddChild("MasterVolume", this.Audio.MasterVolume);
        audioGames.AddChild("MusicVolume", this.Audio.MusicVolume);

        // Controls
        var controlsGames = file.AddChild("Controls");

        //   - KeyboardMouse
        var keyboardMouseGames = controlsGames.AddChild("KeyboardMouse");

        keyboardMouseGames.AddChild("MoveForward", this.Controls.KeyboardMouse.MoveForward);
        keyboardMouseGames.AddChild("MoveBack", this.Controls.KeyboardMouse.MoveBack);
        keyboardMouseGames.AddChild("MoveLeft", this.Controls.KeyboardMouse.MoveLeft);
        keyboardMouseGames.AddChild("MoveRight", this.Controls.KeyboardMouse.MoveRight);
        keyboardMouseGames.AddChild("Jump", this.Controls.KeyboardMouse.Jump);
        keyboardMouseGames.AddChild("Use", this.Controls.KeyboardMouse.Use);
        keyboardMouseGames.AddChild("LookSensitivity", this.Controls.KeyboardMouse.LookSensitivity);
        keyboardMouseGames.AddChild("InvertLookY", this.Controls.KeyboardMouse.InvertLookY);

        //   - Gamepad
        var gamepadGames = controlsGames.AddChild("Gamepad");

        // Load parses these back with GamepadAxisBinding.Parse, so the stored text must take the
        // index-plus-sign form that ToString produces.
        gamepadGames.AddChild("MoveForward", this.Controls.Gamepad.MoveForward);
        gamepadGames.AddChild("MoveBack", this.Controls.Gamepad.MoveBack);
        gamepadGames.AddChild("MoveLeft", this.Controls.Gamepad.MoveLeft);
        gamepadGames.AddChild("MoveRight", this.Controls.Gamepad.MoveRight);
        gamepadGames.AddChild("LookUp", this.Controls.Gamepad.LookUp);
        gamepadGames.AddChild("LookDown", this.Controls.Gamepad.LookDown);
        gamepadGames.AddChild("LookLeft", this.Controls.Gamepad.LookLeft);
        gamepadGames.AddChild("LookRight", this.Controls.Gamepad.LookRight);
        gamepadGames.AddChild("Jump", this.Controls.Gamepad.Jump);
        gamepadGames.AddChild("Use", this.Controls.Gamepad.Use);
        gamepadGames.AddChild("Pause", this.Controls.Gamepad.Pause);
        gamepadGames.AddChild("LookSensitivity", this.Controls.Gamepad.LookSensitivity);
        gamepadGames.AddChild("DeadZone", this.Controls.Gamepad.DeadZone);

        // Gameplay
        var gameplayGames = file.AddChild("Gameplay");

        gameplayGames.AddChild("HeadBobbing", this.Gameplay.HeadBobbing);
        gameplayGames.AddChild("AutoJump", this.Gameplay.AutoJump);
        gameplayGames.AddChild("ShowActions", this.Gameplay.ShowActions);
        gameplayGames.AddChild("Speedrunner", this.Gameplay.Speedrunner);

        // UI
        var uiGames = file.AddChild("UI");

        uiGames.AddChild("Language",this.UI.Language);

        // Save the file.
        file.Save(configPath);
    }
}
