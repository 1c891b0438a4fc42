using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents the main singleton behaviour of the game.
/// </summary>
public class Game : MonoBehaviour
{
    //===============================================
    // Constants
    //===============================================

    /// <summary>
    /// The number of chapters.
    /// </summary>
    public const int NumChapters = 4;
    
    /// <summary>
    /// The number of core chapters. That is, the number of chapters for the initial version of the game.
    /// </summary>
    public const int NumCoreChapters = 4;

    /// <summary>
    /// The number of levels per chapter.
    /// </summary>
    public const int NumLevelsPerChapter = 8;

    /// <summary>
    /// The name of the level to test.
    /// </summary>
    public static string LevelToTest;

    //===============================================
    // Members
    //===============================================

    // The singleton instance of the Game behaviour.
    private static Game _instance;

    // The game's configuration.
    private GameConfig _config;

    // An array containing the name of each level.
    private string[] _levelNameRegistry;
    // An array containing the number of actions required to complete each level.
    private int[] _levelActionsRegistry;

    // The player's profile.
    private PlayerProfile _playerProfile;
    
    // The loading screen.
    private GameObject _loadingScreen;

    // A value indicating whether a level is currently being loaded.
    private bool _isLoadingLevel;

    /// <summary>
    /// Indicates whether the player has completed a new level since the last time
    /// the screen was wiped.
    /// </summary>
    public static bool JustCompletedNewLevel;

    /// <summary>
    /// Indicates the index of the last level that was completed by the player in the current play session. -1
    /// indicates no levels were completed yet.
    /// </summary>
    public static int LastCompletedLevelIndex = -1;

    //===============================================
    // Accessor Properties
    //===============================================

    /// <summary>
    /// Gets the singleton instance of the Game behaviour.
    /// </summary>
    public static Game Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Gets the path of the configuration file.
    /// </summary>
    public string ConfigPath
    {
        get
        {
            // On the Mac player the file sits in the data folder. On other platforms the prefix is
            // empty, so "Parallax.ini" is a relative path resolved against the process's working
            // directory.
            return GetPlatformSpecificFolder(string.Empty) + "Parallax.ini";
        }
    }

    /// <summary>
    /// Gets the game's configuration.
    /// </summary>
    public GameConfig Config
    {
        get { return _config; }
    }

    /// <summary>
    /// Gets an array containing the name of each level.
    /// </summary>
    public string[] LevelNameRegistry
    {
        get { return _levelNameRegistry; }
    }

    /// <summary>
    /// Gets an array containing the number of actions required to complete each level.
    /// </summary>
    public int[] LevelActionsRegistry
    {
        get { return _levelActionsRegistry; }
    }

    /// <summary>
    /// Gets the player's profile.
    /// </summary>
    public PlayerProfile PlayerProfile
    {
        get { return _playerProfile; }
    }

    /// <summary>
    /// Gets the total number of levels, including unreachable ones.
    /// </summary>
    public static int NumLevels
    {
        // This counts every slot, including placeholder entries: 4 chapters × 8 levels = 32. Both
        // registries are sized from this value.
        get { return Game.NumChapters * Game.NumLevelsPerChapter; }
    }

    /// <summary>
    /// Gets the number of levels in the core version of the game.
    /// </summary>
    public static int NumCoreLevels
    {
        get { return Game.NumCoreChapters * Game.NumLevelsPerChapter; }
    }

    /// <summary>
    /// Gets the path of the folder that maps to the given path base on the current platform. This is the game's
    /// root folder plus the given path base, where the platform specific part varies. On windows it may look like:
    /// "GameFolderPath\PathBase\", on mac it may look like: "GameFolderPath/PathBase/".
    /// </summary>
    /// <param name="pathBase">The base path which the platform specific folder should be based on.</param>
    public static string GetPlatformSpecificFolder(string pathBase)
    {
        // Only the Mac player is rooted at Application.dataPath. Elsewhere the result is relative:
        // "Saves" gives "Saves\" on Windows. An empty base gives an empty string, so callers can
        // prepend the result to a bare file name.
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (pathBase == string.Empty)
            {
                return Application.dataPath + System.IO.Path.DirectorySeparatorChar;
            }
            else
            {
                return Application.dataPath + System.IO.Path.DirectorySeparatorChar + pathBase + System.IO.Path.DirectorySeparatorChar;
            }
        }
        
        if (pathBase == string.Empty)
        {
            return string.Empty;
        }
            
        return pathBase + System.IO.Path.DirectorySeparatorChar;
    }
    
    //===============================================
    // Messages
    //===============================================

    /// <summary>
    /// Occurs on the very first frame, before a level is loaded.
    /// </summary>
    void Awake()
    {
        // This must be set before the config loads, because GameConfig.Load and Save read
        // Game.Instance.ConfigPath.
        _instance = this;
        
        this.LoadLevelRegistries();
        
        // This object and the main camera are kept across scene loads, so the coroutines started
        // here survive Application.LoadLevel.
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(Camera.main);
        
        Localizer.Initialize();
        
        _config = new GameConfig();
        _config.Load();

        _playerProfile = new PlayerProfile();
        
        // The loading screen is a child of this object, so it also survives scene loads. The
        // lookup throws if the child is missing.
        _loadingScreen = transform.FindChild("loading_screen").gameObject;
    }
    
    /// <summary>
    /// Loads the level name and level actions registries.
    /// </summary>
    void LoadLevelRegistries()
    {
        // Both arrays have exactly NumLevels slots. The levels asset must not list more non-header
        // lines than that, or the index runs past the end.
        _levelNameRegistry = new string[Game.NumLevels];
        _levelActionsRegistry = new int[Game.NumLevels];
        
        int i = 0;
        
        // Blank lines and lines starting with '[' are skipped and use no index, so slot i holds
        // the i-th remaining line.
        foreach (var line in Resources.Load<TextAsset>("levels").text.Split(
                    new char[] { '\n', '\r' },
                    StringSplitOptions.RemoveEmptyEntries).Where(s => !s.StartsWith("[")))
        {
            // Each line is tab-separated: the name, then an optional required action count.
            // Repeated tabs count as one separator.
            string[] parts = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            _levelNameRegistry[i] = parts[0];
            
            // Without a second column the action count stays 0.
            if (parts.Length >= 2)
            {
                // Parsing uses the invariant culture so the result does not depend on the player's
                // locale. Non-integer text throws.
                _levelActionsRegistry[i] = int.Parse(parts[1],
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            
            // Increment the index.
            i++;
        }
    } 

    /// <summary>
    /// Occurs on the very first frame after awake.
    /// </summary>
    void Start()
    {
        // The two coroutines run side by side, so profile loading does not wait for the splash
        // screen or the menu.
        StartCoroutine("StartAsync");
        StartCoroutine("UpdatePlayerProfileAsync");
    }
    
    /// <summary>
    /// Sets up initial configuration and loads the first level.
    /// </summary>
    IEnumerator StartAsync()
    {
        //
        // Load configuration.
        //
        
        _config.Video.Apply();
        _config.Video.Advanced.Apply();
        _config.UI.Apply();
        
        var colorManager = Camera.main.GetComponent<ColorManager>();
        colorManager.enabled = true;

        yield return null; // Wait for the configuration to be applied.

        Screen.showCursor = false;
        Screen.lockCursor = true;

        if (LevelToTest != null)
        {
            this.GoToLevel(LevelToTest);

            // GoToLevel only starts a coroutine, so these broadcasts run before the test level has
            // loaded.
            _config.Audio.Apply();
            _config.Gameplay.Apply();
        }
        else
        {
            //
            // Load the splash screen.
            //

            Application.LoadLevel("splash");
            yield return null; // wait for the artwork to be rendered.

            // Wait until the splash screen intro is over.
            while (SplashScreen.Instance != null)
            {
                // SplashScreen.Instance becomes null once the splash object is gone. This polls
                // once per frame with no timeout.
                yield return null;
            }

            //
            // Load the menu.
            //

            Application.LoadLevel("menu");
            yield return null; // Wait for the artwork to be rendered.

            // These are applied after the menu scene has loaded so that its objects receive the
            // audio and gameplay broadcasts.
            _config.Audio.Apply();
            _config.Gameplay.Apply();

            //
            // Show the home menu.
            //
            
            GameMenu.Instance.Show("home");
            Wiper.Instance.Open();
        }
    }
    
    /// <summary>
    /// Loads and saves the player's profile automatically.
    /// </summary>
    IEnumerator UpdatePlayerProfileAsync()
    {
        yield return null;

        // Load the player's profile.
        while (!_playerProfile.Load())
        {
            // Load is retried every second until it returns true. Autosave never begins before a
            // successful load.
            float timePassed = 0f;

            while (timePassed <= 1f)
            {
                // Unscaled time is used so the wait still advances when Time.timeScale is 0.
                timePassed += Time.unscaledDeltaTime;

                yield return null;
            }
        }

        // Save the file automatically.
        while (true)
        {
            // After an unsaved change is seen, saving waits about a second, so changes made in
            // that window are written together.
            if (!_playerProfile.IsSaved)
            {
                float timePassed = 0f;
                while (timePassed <= 1f)
                {
                    timePassed += Time.unscaledDeltaTime;
                    
                    yield return null;
                }

                _playerProfile.Save();
            }
            else
            {
                // The profile is already saved, so this checks again next frame.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Gets the name of the chapter at the given index.
    /// </summary>
    public char GetChapterName(int chapterIndex)
    {
        // Core chapters are lettered from 'A' (0 gives 'A', 3 gives 'D'). Later chapters continue
        // from 'X', so index 4 gives 'X'. With both counts at 4, only out-of-range indexes reach
        // the second branch.
        if (chapterIndex < Game.NumCoreChapters)
        {
            return (char)('A' + chapterIndex);
        }
        
        return (char)('X' + chapterIndex - Game.NumCoreChapters);
    }

    /// <summary>
    /// Gets the level index that maps to the given chapter and chapter level index.
    /// </summary>
    public int GetLevelIndex(int chapterIndex, int chapterLevelIndex)
    {
        // Example: chapter 2, level 3 gives 2 × 8 + 3 = 19. No range check is made.
        return chapterIndex * Game.NumLevelsPerChapter + chapterLevelIndex;
    }

    /// <summary>
    /// Gets the level index that maps to the give level name.
    /// </summary>
    public int GetLevelIndex(string levelName)
    {
        // Returns -1 when the name is not in the registry.
        return Array.IndexOf(_levelNameRegistry, levelName);
    }

    /// <summary>
    /// Gets the level name that maps to the given chapter and chapter level index.
    /// </summary>
    public string GetLevelName(int chapterIndex, int chapterLevelIndex)
    {
        return this.GetLevelName(this.GetLevelIndex(chapterIndex, chapterLevelIndex));
    }

    /// <summary>
    /// Gets the level name that maps to the given level index.
    /// </summary>
    public string GetLevelName(int levelIndex)
    {
        return _levelNameRegistry[levelIndex];
    }

    /// <summary>
    /// Gets the number of actions required to complete the level at the given level index.
    /// </summary>
    public int GetLevelRequiredActions(int levelIndex)
    {
        return _levelActionsRegistry[levelIndex];
    }

    /// <summary>
    /// Gets the number of actions required to complete the level at the given chapter and chapter level index.
    /// </summary>
    public int GetLevelRequiredActions(int chapterIndex, int chapterLevelIndex)
    {
        return this.GetLevelRequiredActions(this.GetLevelIndex(chapterIndex, chapterLevelIndex));
    }

    /// <summary>
    /// Gets the number of actions required to complete the level with the given name.
    /// </summary>
    public int GetLevelRequiredActions(string levelName)
    {
        return this.GetLevelRequiredActions(this.GetLevelIndex(levelName));
    }

    /// <summary>
    /// Gets the chapter index that maps to the given level index.
    /// </summary>
    public int GetChapterIndex(int levelIndex)
    {
        // This is the inverse of GetLevelIndex: 19 / 8 = 2.
        return levelIndex / Game.NumLevelsPerChapter;
    }

    /// <summary>
    /// Gets the chapter level index that maps to the given level index.
    /// </summary>
    public int GetChapterLevelIndex(int levelIndex)
    {
        // Example: 19 % 8 = 3.
        return levelIndex % Game.NumLevelsPerChapter;
    }

    /// <summary>
    /// Gets the next available level index that follows the given one. Or
    /// -1 if none was found.
    /// </summary>
    public int GetNextAvailableLevelIndex(int currentLevelIndex)
    {
        // The scan starts strictly after the given index, so passing -1 starts from level 0.
        for (int i = currentLevelIndex + 1; i < Game.NumLevels; i++)
        {
            if (this.IsLevelAvailable(i))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Determines whether the level with the given name has been made.
    /// </summary>
    public bool IsLevelMade(string levelName)
    {
        // Names starting with '-' or ending with ')' mark slots that are treated as not made.
        return !levelName.StartsWith("-") && !levelName.EndsWith(")");
    }

    /// <summary>
    /// Determines whether the level with the given name has been made.
    /// </summary>
    public bool IsLevelMade(int levelIndex)
    {
        return this.IsLevelMade(this.GetLevelName(levelIndex));
    }

    /// <summary>
    /// Determines whether the level with the given chapter and chapter level
    /// index has been made.
    /// </summary>
    public bool IsLevelMade(int chapterIndex, int chapterLevelIndex)
    {
        return this.IsLevelMade(this.GetLevelIndex(chapterIndex, chapterLevelIndex));
    }

    /// <summary>
    /// Determines whether the level with the given name is available to be played on
    /// the current playthrough.
    /// </summary>
    public bool IsLevelAvailable(string levelName)
    {
        // A level is available when it is both unlocked by the profile's highest playable index
        // and made.
        return this.GetLevelIndex(levelName) <= Game.Instance.PlayerProfile.HighestPlayableLevelIndex
            && this.IsLevelMade(levelName);
    }

    /// <summary>
    /// Determines whether the level with the given level index is available to be played on
    /// the current playthrough.
    /// </summary>
    public bool IsLevelAvailable(int levelIndex)
    {
        return this.IsLevelAvailable(this.GetLevelName(levelIndex));
    }

    /// <summary>
    /// Determines whether the level with the given chapter and chapter level index
    /// is available to be played on the current playthrough.
    /// </summary>
    public bool IsLevelAvailable(int chapterIndex, int chapterLevelIndex)
    {
        return this.IsLevelAvailable(this.GetLevelIndex(chapterIndex, chapterLevelIndex));
    }

    /// <summary>
    /// Navigates the game to the level with the given name.
    /// </summary>
    public void GoToLevel(int levelIndex)
    {
        this.GoToLevel(this.GetLevelName(levelIndex));
    }

    /// <summary>
    /// Navigates the game to the level with the given chapter and chapter level index.
    /// </summary>
    public void GoToLevel(int chapterIndex, int chapterLevelIndex)
    {
        // This uses the same arithmetic as GetLevelIndex(chapterIndex, chapterLevelIndex).
        this.GoToLevel(chapterIndex * Game.NumLevelsPerChapter + chapterLevelIndex);
    }

    /// <summary>
    /// Navigates the game to the level with the given name.
    /// </summary>
    public void GoToLevel(string levelName)
    {
        StartCoroutine("GoToLevelAsync", levelName);
    }

    /// <summary>
    /// Asynchronously navigates the game to the level with the given name.
    /// </summary>
    IEnumerator GoToLevelAsync(string levelName)
    {
        // While a level load or restart is running, further requests are dropped, not queued.
        if (_isLoadingLevel)
        {
            yield break;
        }

        _isLoadingLevel = true;

        // This is captured before LevelToTest is cleared below.
        bool isTesting = LevelToTest != null;

        // Notify all game objects the level is ending.
        var allGameObjects = FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            // The message is sent before the wipe starts, so objects in the outgoing scene can
            // react while it is still loaded.
            go.SendMessage("OnGoToLevel", SendMessageOptions.DontRequireReceiver);
        }

        if (GameMenu.Instance != null)
        {
            GameMenu.Instance.Lock();
        }

        // The total wait covers the longer of the wipe and the music fade, plus half a second.
        // Example: a 1 s wipe and a 2 s fade give 2.5 s; after the 1 s wipe, 1.5 s remain before
        // loading.
        float remainingWaitTime = Mathf.Max(Wiper.Instance.WipeDuration, MusicManager.Instance.FadeDuration) + 0.5f;

        if (!isTesting)
        {
            Wiper.Instance.Close();

            yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

            remainingWaitTime -= Wiper.Instance.WipeDuration;
        }
        else
        {
            // The test path closes the wiper at once and skips the extra wait. LevelToTest is
            // cleared so that later navigation takes the normal path.
            Wiper.Instance.ForceClose();

            LevelToTest = null;
        }

        yield return null; // Wait for the wiper to close if it isn't already closed.

        // Show the loading screen.
        _loadingScreen.SetActive(true);

        // Wait for the transition to complete.
        if (!isTesting && remainingWaitTime > 0f)
        {
            yield return new WaitForSeconds(remainingWaitTime);
        }

        // Load the new level.
        var loadJob = Application.LoadLevelAsync(levelName);

        yield return loadJob; // Wait for the level to load.

        // Hide the loading screen.
        _loadingScreen.SetActive(false);

        yield return null; // wait for the artwork to be rendered.

        // Level ready.
        Wiper.Instance.Open();

        // This is cleared only after the wiper starts opening, so requests are ignored for the
        // whole transition.
        _isLoadingLevel = false;
    }

    /// <summary>
    /// Navigates the game to the home menu.
    /// </summary>
    public void GoHome()
    {
        StartCoroutine("GoHomeAsync");
    }

    /// <summary>
    /// Asynchronously navigates the game to the home menu.
    /// </summary>
    IEnumerator GoHomeAsync()
    {
        // No loading screen is shown while the menu loads.
        Wiper.Instance.Close();

        yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

        yield return null; // Wait for the wiper to close if it isn't already closed.

        // Load the new level.
        var loadJob = Application.LoadLevelAsync("menu");

        yield return loadJob; // Wait for the level to load.

        yield return null; // Wait for the artwork to be rendered.

        // Show the home menu.
        GameMenu.Instance.Show("home", "play");
        Wiper.Instance.Open();
    }

    /// <summary>
    /// Navigates the game to the level with the current name.
    /// </summary>
    public void RestartLevel()
    {
        StartCoroutine("RestartLevelAsync");
    }

    /// <summary>
    /// Asynchronously navigates the game to the level with the current name.
    /// </summary>
    IEnumerator RestartLevelAsync()
    {
        if (_isLoadingLevel)
        {
            yield break;
        }

        _isLoadingLevel = true;

        // This follows the same guard and sequence as GoToLevelAsync, but without the OnGoToLevel
        // message, the menu lock or the extra music-fade wait.
        Wiper.Instance.Close();

        yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

        yield return null; // Wait for the wiper to close if it isn't already closed.

        // Show the loading screen.
        _loadingScreen.SetActive(true);

        // Load the new level.
        var loadJob = Application.LoadLevelAsync(Application.loadedLevelName);

        yield return loadJob; // Wait for the level to load.

        // Hide the loading screen.
        _loadingScreen.SetActive(false);

        yield return null; // wait for the artwork to be rendered.
        
        // Level ready.
        Wiper.Instance.Open();

        _isLoadingLevel = false;
    }

    /// <summary>
    /// Navigates the game to the next available level. Or goes home, if there
    /// are no more available levels.
    /// </summary>
    public void GoToNextLevel()
    {
        // This requires Level.Instance, so it only works from inside a level. When no later level
        // is available, the game returns to the menu.
        int nextIndex = this.GetNextAvailableLevelIndex(Level.Instance.LevelIndex);

        if (nextIndex != -1)
        {
            this.GoToLevel(nextIndex);
        }
        else
        {
            this.GoHome();
        }
    }
}
