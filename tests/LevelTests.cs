/*
 * Plays levels end to end through Host and Driver. Tests hold keys or click buttons for counted
 * frames, then wait with Host.RunUntil for states of Level, Player, Wiper, HUD and GameMenu. The
 * walking frame counts are tuned to level A1's layout. The speedrun and goal tests also read state
 * that outlives a scene: Level.SpeedrunTime and the PlayerPrefs the profile writes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Playing a level: going to it, moving, falling, pausing, reaching the goal, speedrun mode and the
/// tutorial hints, each run from the start as the example runs it.
/// </summary>
public class LevelTests : GameTest
{
    /// <summary>
    /// Walks the first level's course: up to the step, a jump onto the raised part, on to the goal.
    /// </summary>
    static void WalkFirstLevelToTheGoal()
    {
        // These counts fit A1's layout and the player's speed. Two tests rely on them reaching the
        // goal.
        Driver.Hold(30, "w");
        Driver.Hold(10, "w", "space");
        Driver.Hold(40, "w");
    }

    [Fact]
    public void GoingToALevelFromThePlayPageLoadsItAndSpawnsThePlayer()
    {
        StartToHome();
        GameObject loadingScreen = Game.Instance.transform.FindChild("loading_screen").gameObject;

        Assert.True(Driver.Click("play_button"));
        // Three frames pass between the clicks so the play page can come up.
        Host.Frames(3);
        Assert.True(Driver.Click("level_button"));

        // The order is: the wiper closes fully, the loading screen shows, then scene A1 loads with
        // the level still Starting.
        Assert.True(Host.RunUntil(() => Wiper.Instance.Openness == 0f, 100));
        Assert.True(Host.RunUntil(() => loadingScreen.activeSelf, 100));
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "A1", 200));
        Assert.Equal(LevelState.Starting, Level.Instance.State);
        Host.Frames(2);
        // Two frames later the loading screen is gone, but the crosshair stays hidden until the
        // level has Started.
        Assert.False(loadingScreen.activeSelf);
        Assert.False(HUD.Instance.Crosshair.gameObject.activeSelf);
        Assert.NotNull(GameMenu.Instance);
        Assert.False(GameMenu.Instance.IsShowing);

        float started = Time.time;
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Started, 200));
        // Starting lasts at least Level.StartDuration. After it, the HUD is fully visible and the
        // wiper fully open.
        Assert.True(Time.time - started >= Level.StartDuration);
        Assert.True(HUD.Instance.Crosshair.gameObject.activeSelf);
        Assert.Equal(1f, HUD.Instance.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(1f, Wiper.Instance.Openness);
        Assert.Equal("A1", Application.loadedLevelName);

        Player player = Player.Instance;
        Assert.True(player.HasMoveControl);
        Assert.Equal(PlayerLifeState.Alive, player.LifeState);
        Assert.InRange(Vector3.Distance(player.transform.position, LevelSpawn.Instance.transform.position), 0.3f, 0.5f);
        Assert.Equal(Dimension.Positive, player.GetDimension());
    }

    [Fact]
    public void StartingAtALevelSendsTheGameStraightToItWithTheSettingsApplied()
    {
        // Edits the written ini so the field of view becomes 90 and the music 0.3. Both must hold
        // once the game starts straight at A3.
        StartWithEdits("FieldOfView = 70", "FieldOfView = 90", "MusicVolume = 0.6", "MusicVolume = 0.3");
        Driver.Start("A3");

        // For one frame the level's objects run without the game, and the game's code throws; then
        // the game scene replaces them.
        Host.Frame();
        Assert.NotEmpty(Host.Errors);
        // Cleared so that GameTest.Dispose, which fails on any logged error, still passes.
        Host.Errors.Clear();

        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started && Player.Instance.HasMoveControl, 300));
        Assert.Equal("A3", Application.loadedLevelName);
        Assert.True(HUD.Instance.Crosshair.gameObject.activeSelf);
        Assert.Equal(90f, Camera.main.fieldOfView);
        Assert.Equal(0.3f, MusicManager.Instance.audio.volume, 2);
    }

    [Fact]
    public void HoldingForwardWalksOverTheTilesAndSpaceJumps()
    {
        EnterLevel("A1");
        Player player = Player.Instance;

        Driver.Hold(20, "w");

        Assert.True(player.transform.position.z > 1.0f);
        Assert.True(player.IsGrounded);
        // Tiles lie on whole-unit z, so the tile under the player has the player's rounded z.
        Assert.Equal(Mathf.Round(player.transform.position.z), player.CurrentTile.transform.position.z);
        Assert.NotNull(player.LastSafeTile);

        Driver.Hold(5, "space");
        Assert.False(player.IsGrounded);
        Assert.True(player.transform.position.y > 0.6f);

        Assert.True(Host.RunUntil(() => player.IsGrounded, 100));
        // After landing, the player stands 0.3 to 0.45 above the tile's position.
        Assert.InRange(player.transform.position.y - player.CurrentTile.transform.position.y, 0.3f, 0.45f);
    }

    [Fact]
    public void WithAutoJumpOnWalkingOffAnEdgeJumps()
    {
        EnterLevel("A1");
        // Set without Apply after entering. A peak above 0.6 shows the player jumped on leaving
        // the edge.
        Game.Instance.Config.Gameplay.AutoJump = true;
        Player player = Player.Instance;
        float highest = 0;

        Host.SetKey("d", true);
        for (int i = 0; i < 40; i++)
        {
            Host.Frame();
            highest = Mathf.Max(highest, player.transform.position.y);
        }

        Assert.True(highest > 0.6f);
    }

    [Fact]
    public void FallingOutOfTheDeathBoxRespawnsAboveTheLastSafeTile()
    {
        Level level = EnterLevel("A1");
        Player player = Player.Instance;
        Driver.Hold(12, "w");
        // Twelve frames forward plus twenty to settle leave a safe tile recorded at z of at least
        // 1.
        Host.Frames(20);
        Tile safeTile = player.LastSafeTile;
        Assert.True(safeTile.transform.position.z >= 1);

        Driver.Hold(60, "d");
        Assert.True(Host.RunUntil(() => level.Statistics.NumDeaths == 1, 200));
        Assert.Equal(1, level.Statistics.NumOutOfBoundsDeaths);

        Assert.True(Host.RunUntil(() => player.LifeState == PlayerLifeState.Alive, 300));
        Assert.True(player.HasMoveControl);
        // The respawn lands within 0.35 of the safe tile's SafePoint raised by
        // Level.RespawnHeight. Settling afterwards adds no death.
        Assert.InRange(Vector3.Distance(player.transform.position, safeTile.SafePoint + Vector3.up * Level.RespawnHeight), 0f, 0.35f);
        Host.Frames(50);
        Assert.True(player.IsGrounded);
        Assert.Equal(1, level.Statistics.NumDeaths);
    }

    [Fact]
    public void EscapePausesAndResumesAndThePausePageRetriesAndQuits()
    {
        Level level = EnterLevel("A1");

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => level.State == LevelState.Paused, 100));
        Assert.Equal("pause", GameMenu.Instance.CurrentPageID);
        // Pausing sets the time scale to 0. The same escape key resumes and restores it to 1.
        Assert.Equal(0f, Time.timeScale);

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => level.State == LevelState.Started, 100));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameMenu.Instance.IsShowing);

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => level.State == LevelState.Paused, 100));
        Assert.True(Driver.Click("retry_button"));
        // Retry makes a new Level instance, so the wait compares against the old one.
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance != level && Level.Instance.State == LevelState.Started, 300));
        Assert.Equal("A1", Application.loadedLevelName);

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Paused, 100));
        Assert.True(Driver.Click("quit_button"));
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "menu" && GameMenu.Instance.IsShowing, 300));
        Host.Frames(3);
        // After three frames, the play page shows over the home root page.
        Assert.Equal("play", GameMenu.Instance.CurrentPageID);
        Assert.Equal("home", GameMenu.Instance.RootPageID);
    }

    [Fact]
    public void ReachingTheGoalCompletesTheLevelAndNextGoesOn()
    {
        Level level = EnterLevel("A1");
        Player player = Player.Instance;

        WalkFirstLevelToTheGoal();

        // At the goal the player's life state becomes Dead, resting 0.4 to 0.5 from the goal.
        Assert.True(Host.RunUntil(() => player.LifeState == PlayerLifeState.Dead, 100));
        Assert.InRange(Vector3.Distance(player.transform.position, LevelGoal.Instance.transform.position), 0.4f, 0.5f);
        Assert.Equal(0, Game.Instance.PlayerProfile.HighestCompletedLevelIndex);
        // The -1 default would show the key was never written.
        Assert.Equal(0, PlayerPrefs.GetInt("HIGHEST_COMPLETED_LEVEL_INDEX", -1));
        Assert.True(Game.Instance.PlayerProfile.IsLevelPerfect(0));
        Assert.True(Host.RunUntil(() => GameMenu.Instance.CurrentPageID == "summary", 200));

        Assert.True(Driver.Click("next_button"));

        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.LevelName == "A2" && Level.Instance.State == LevelState.Started, 400));
    }

    [Fact]
    public void SpeedrunTimeRunsFromTheFirstLevelIntoTheNextAndResetsOnQuit()
    {
        StartToHome();
        Game.Instance.Config.Gameplay.Speedrunner = true;
        Assert.True(Driver.Click("play_button"));
        Host.Frames(3);
        Assert.True(Driver.Click("level_button"));
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started, 400));
        Host.Frames(5);
        Assert.True(Level.SpeedrunTime > 0f);

        WalkFirstLevelToTheGoal();
        Assert.True(Host.RunUntil(() => GameMenu.Instance.CurrentPageID == "summary", 300));
        float firstLevelTime = Level.SpeedrunTime;

        // Retrying the first level starts a new run from 0.
        Assert.True(Driver.Click("retry_button"));
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Started, 400));
        // Retrying restarts the timer, so it must be below the finished run's time.
        Assert.True(Level.SpeedrunTime < firstLevelTime);
        WalkFirstLevelToTheGoal();
        Assert.True(Host.RunUntil(() => GameMenu.Instance.CurrentPageID == "summary", 300));
        firstLevelTime = Level.SpeedrunTime;
        Assert.True(Driver.Click("next_button"));
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.LevelName == "A2" && Level.Instance.State == LevelState.Started, 400));

        Host.Frames(5);
        // Next carries the time into A2, so it keeps growing, and quitting sets it back to 0.
        Assert.True(Level.SpeedrunTime > firstLevelTime);

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Paused, 100));
        Assert.True(Driver.Click("quit_button"));
        Host.Frames(2);
        Assert.Equal(0f, Level.SpeedrunTime);
    }

    [Fact]
    public void TheGoalMarkerShowsWhileTheGoalIsInFrontAndComesBackAfterATurn()
    {
        EnterLevel("A1");
        Image marker = HUD.Instance.GoalMarker;
        System.Func<bool> shown = () => marker.gameObject.activeSelf && marker.enabled;
        Assert.True(Host.RunUntil(shown, 200));

        // Facing the goal shows the marker. One half turn hides it, and a second brings it back.
        TurnHalfRound();
        Assert.False(shown());
        TurnHalfRound();

        Assert.True(shown());
    }

    static void TurnHalfRound()
    {
        // The test relies on 6 for six frames turning the view about half round. A frame at 0
        // stops the turn.
        Host.SetAxis("Mouse X", 6f);
        Host.Frames(6);
        Host.SetAxis("Mouse X", 0f);
        Host.Frame();
    }

    [Fact]
    public void TheTutorialShowsItsHintsWithTheBoundKeys()
    {
        StartToHome();
        Game.Instance.Config.Gameplay.ShowActions = true;
        // Goes to the level without starting the game again as EnterLevel would, keeping
        // ShowActions set on the home page.
        EnterLevelFromHome("A1");
        HUD hud = HUD.Instance;
        System.Func<string> hint = () => hud.Instructions.gameObject.activeSelf ? hud.Instructions.GetComponentInChildren<UnityEngine.UI.Text>().text : null;
        Assert.Equal("0 / 0", hud.ActionsText.text);
        // A config applied while no hint is shown leaves the hidden hint alone.
        Game.Instance.Config.UI.Apply();
        Host.SetAxis("Mouse X", 0.01f);
        Host.Frame();
        Host.SetAxis("Mouse X", 0f);

        // The hints come in the order Look, Move, Jump, Pause. Each appears after the previous
        // action is done.
        Assert.True(Host.RunUntil(() => hint() == "Look:  Mouse", 300));
        Host.SetAxis("Mouse X", 2f);
        Host.SetAxis("Mouse Y", 1f);
        Host.Frames(4);
        Host.SetAxis("Mouse X", -2f);
        Host.SetAxis("Mouse Y", -1f);
        Host.Frames(4);
        Host.SetAxis("Mouse X", 0f);
        Host.SetAxis("Mouse Y", 0f);

        Assert.True(Host.RunUntil(() => hint() == "Move:  W,A,S,D", 200));
        Game.Instance.Config.Controls.KeyboardMouse.MoveForward = "up";
        Game.Instance.Config.Controls.KeyboardMouse.Apply();
        // Rebinding plus Apply rewrites the shown hint at once, with the key in upper case.
        Assert.Equal("Move:  UP,A,S,D", hint());
        Driver.Hold(5, "a");
        Driver.Hold(5, "d");
        Driver.Hold(5, "up");

        Assert.True(Host.RunUntil(() => hint() == "Jump:  SPACE", 200));
        Host.Frames(130);
        // Repeats WalkFirstLevelToTheGoal's counts with the rebound up key in place of w.
        Driver.Hold(20, "up");
        Driver.Hold(10, "up", "space");
        Driver.Hold(5, "up");

        Assert.True(Host.RunUntil(() => hint() == "Pause:  Esc", 100));
    }

    static void EnterLevelFromHome(string levelName)
    {
        Game.Instance.GoToLevel(levelName);
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started && Player.Instance.HasMoveControl, 1000));
    }
}
