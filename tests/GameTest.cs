using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs in a temporary working folder of its own (the settings file and PlayerPrefs live
/// there) on a reset engine, and starts the game through the example's scenes.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string _previousFolder;
    readonly string _folder;

    protected GameTest()
    {
        _previousFolder = Directory.GetCurrentDirectory();
        _folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_folder);
        Directory.SetCurrentDirectory(_folder);
        Host.Reset();
        Controls.IsDrunk = false;
    }

    /// <summary>
    /// Whatever the game threw during the test, the engine logged; none is expected.
    /// </summary>
    public void Dispose()
    {
        string[] errors = Host.Errors.ToArray();
        Host.Reset();
        Directory.SetCurrentDirectory(_previousFolder);
        Directory.Delete(_folder, true);
        Assert.Empty(errors);
    }

    protected static void Frames(float seconds)
    {
        Host.Frames((int)Math.Round(seconds / Host.FrameLength));
    }

    /// <summary>
    /// Starts once to write the defaults, edits the file (pairs of line and replacement), and starts
    /// again with it.
    /// </summary>
    protected static GameConfig StartWithEdits(params string[] edits)
    {
        Driver.Start();
        string text = File.ReadAllText("Parallax.ini");
        for (int i = 0; i < edits.Length; i += 2)
        {
            Assert.Contains(edits[i], text);
            text = text.Replace(edits[i], edits[i + 1]);
        }

        File.WriteAllText("Parallax.ini", text);
        Driver.Start();
        return Game.Instance.Config;
    }

    /// <summary>
    /// Starts from the first scene and runs until the home page is shown.
    /// </summary>
    protected static void StartToHome()
    {
        Driver.Start();
        Assert.True(Driver.RunUntilHome());
    }

    /// <summary>
    /// From the home page, goes to the level as the game does and runs until the player has control.
    /// </summary>
    protected static Level EnterLevel(string levelName)
    {
        StartToHome();
        Game.Instance.GoToLevel(levelName);
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started && Player.Instance.HasMoveControl, 1000));
        Assert.Equal(levelName, Level.Instance.LevelName);
        return Level.Instance;
    }
}
