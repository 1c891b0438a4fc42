using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the player would, from its first scene, and drives the frames. Input comes from
/// standard input, one step a line:
///   N [key ...]       hold the named keys (w, a, s, d, space, escape, mouse 0) for N frames
///   click NAME        click the active button of that name
///   mouse X Y         move the pointer
///   axis NAME VALUE   set an input axis ("Mouse X", "Horizontal", "joystick axis 2")
/// After the home page is shown, and after each step, one line tells what the game shows.
/// </summary>
public static class Program
{
    /// <summary>
    /// The optional argument names the scene loaded first: "game" by default, or a level, which the
    /// game then starts straight away as the engine's way to play one level.
    /// </summary>
    public static void Main(string[] args)
    {
        string firstScene = args.Length > 0 ? args[0] : "game";
        Driver.Start(firstScene);

        if (firstScene == "game")
        {
            Driver.RunUntilHome();
        }
        else
        {
            Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started, 3000);
        }

        Console.WriteLine(Driver.Describe());

        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            Driver.Step(line);
            Console.WriteLine(Driver.Describe());
        }
    }
}

/// <summary>
/// The device and the screen: feeds input to the host and reads what the game shows.
/// </summary>
public static class Driver
{
    /// <summary>
    /// Puts the engine back as at start, registers the scenes and loads the first one.
    /// </summary>
    public static void Start(string firstScene = "game")
    {
        Host.Reset();
        Scenes.Register();
        Host.LoadScene(firstScene);
    }

    public static bool RunUntilHome()
    {
        return Host.RunUntil(() => GameMenu.Instance != null && GameMenu.Instance.IsShowing && GameMenu.Instance.CurrentPageID == "home" && Wiper.Instance.Openness >= 1.0f, 3000);
    }

    /// <summary>
    /// Holds the keys for the given number of frames, then lets them go.
    /// </summary>
    public static void Hold(int frames, params string[] keys)
    {
        foreach (string key in keys)
        {
            Host.SetKey(key, true);
        }

        Host.Frames(frames);

        foreach (string key in keys)
        {
            Host.SetKey(key, false);
        }
    }

    /// <summary>
    /// Clicks the active, enabled button of that name while the event system is enabled; tells whether
    /// there was one.
    /// </summary>
    public static bool Click(string name)
    {
        Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && b.enabled);

        // Clicks reach the interface only through an enabled event system.
        if (button == null || EventSystem.current == null)
        {
            return false;
        }

        button.onClick.Invoke();
        return true;
    }

    public static void Step(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        if (words[0] == "click")
        {
            if (!Click(string.Join(" ", words.Skip(1))))
            {
                Console.WriteLine("no active button " + string.Join(" ", words.Skip(1)));
            }

            Host.Frame();
        }
        else if (words[0] == "mouse")
        {
            Host.SetMousePosition(new Vector3(Number(words[1]), Number(words[2]), 0));
            Host.Frame();
        }
        else if (words[0] == "axis")
        {
            Host.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)), Number(words[words.Length - 1]));
            Host.Frame();
        }
        else if (!words[0].All(char.IsDigit))
        {
            Console.WriteLine("unknown step " + line.Trim());
        }
        else
        {
            // Key names may hold spaces ("mouse 0", "joystick button 1"): a number after a word
            // joins it, and so does "button" after "joystick".
            var keys = words.Skip(1).Aggregate(new System.Collections.Generic.List<string>(), (list, word) =>
            {
                if (list.Count > 0 && (word.All(char.IsDigit) || (word == "button" && list[list.Count - 1] == "joystick")))
                {
                    list[list.Count - 1] += " " + word;
                }
                else
                {
                    list.Add(word);
                }

                return list;
            });

            Hold(int.Parse(words[0], CultureInfo.InvariantCulture), keys.ToArray());
        }
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One line of what the game shows.
    /// </summary>
    public static string Describe()
    {
        GameMenu menu = GameMenu.Instance;
        Level level = Level.Instance;
        Player player = Player.Instance;
        HUD hud = HUD.Instance;
        string dialog = menu != null && menu.IsShowingDialog ? menu.Dialog.transform.FindChild("box/message").GetComponent<Text>().text : "-";
        string hint = hud != null && hud.Instructions.gameObject.activeSelf ? hud.Instructions.GetComponentInChildren<Text>().text : "-";
        Soften soften = Camera.main != null ? Camera.main.GetComponent<Soften>() : null;

        string text = string.Format(CultureInfo.InvariantCulture, "frame={0} scene={1} page={2} dialog=\"{3}\" wipe={4:0.00}{5}",
            Time.frameCount, Application.loadedLevelName, menu != null && menu.IsShowing ? menu.CurrentPageID : "-", dialog,
            Wiper.Instance.Openness, Game.Instance.transform.FindChild("loading_screen").gameObject.activeSelf ? " loading" : "");

        if (level != null)
        {
            WipedAudioSource ambience = UnityEngine.Object.FindObjectOfType<WipedAudioSource>();
            text += string.Format(CultureInfo.InvariantCulture, " level={0} speedrun={1:0.00} ambience={2:0.00}",
                level.State, Level.SpeedrunTime, ambience != null ? ambience.audio.volume : 0);
        }

        if (player != null)
        {
            text += string.Format(CultureInfo.InvariantCulture, " pos={0} life={1} dim={2} grounded={3}",
                player.transform.position, player.LifeState, player.GetDimension(), player.IsGrounded);
        }

        if (level != null && level.Statistics != null)
        {
            LevelStatistics statistics = level.Statistics;
            text += string.Format(CultureInfo.InvariantCulture, " hint=\"{0}\" deaths={1} activations={2} crossings={3} boosts={4} busy={5}",
                hint, statistics.NumDeaths, statistics.NumTerminalActivations, statistics.NumRiftCrossings, statistics.NumBoosts, Terminal.IsNetworkBusy);
        }

        if (hud != null)
        {
            text += string.Format(CultureInfo.InvariantCulture, " crosshair={0} actions=\"{1}\"",
                hud.Crosshair.gameObject.activeSelf, hud.ActionsWidget.activeSelf ? hud.ActionsText.text : "-");
        }

        text += string.Format(CultureInfo.InvariantCulture, " completed={0} perfect={1} soften={2:0.00} music={3:0.00}",
            Game.Instance.PlayerProfile.HighestCompletedLevelIndex, Game.Instance.PlayerProfile.NumPerfectLevels,
            soften != null ? soften.Intensity : 0,
            MusicManager.Instance != null ? MusicManager.Instance.audio.volume : 0);

        return text;
    }
}
