/*
 * Checks the settings file: the defaults written on the first start, edited values loading back, a
 * file missing a required key being rewritten, and the UJeli text tree the file is written in.
 * InCulture swaps the current culture around an action, so that writing and reading can run under
 * a culture that formats numbers differently. The UJeli tests build or parse trees directly and
 * compare values and the text written back.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings file Game loads at its ConfigPath, and the UJeli tree it is written in.
/// </summary>
public class SettingsTests : GameTest
{
    /// <summary>
    /// Runs the action with the given current culture, then puts the one before back.
    /// </summary>
    static void InCulture(CultureInfo culture, System.Action action)
    {
        CultureInfo previous = CultureInfo.CurrentCulture;
        // The finally puts the previous culture back even if the action throws, so a failing test
        // can't leave later tests in the swapped culture.
        CultureInfo.CurrentCulture = culture;
        try
        {
            action();
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public void FirstLoadWritesTheDefaultsAndReadsThemBackInAnyCulture()
    {
        // A culture with a comma for the decimal point, as many machines have.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        InCulture(comma, () =>
        {
            // The first start writes the defaults and the second reads that file back, so the
            // values checked have gone through a write and a read under the comma culture.
            Driver.Start();
            Driver.Start();
        });

        Assert.Equal(0.6f, Game.Instance.Config.Audio.MusicVolume);
        Assert.Equal(0.2f, Game.Instance.Config.Controls.Gamepad.DeadZone);

        UJeli file = UJeli.Load(Game.Instance.ConfigPath);
        Assert.Equal(0.6f, file["Audio"]["MusicVolume"].FloatValue);
        Assert.Equal("w", file["Controls"]["KeyboardMouse"]["MoveForward"].Value);
        // A gamepad binding is an axis index followed by a sign, here axis 2 in the positive
        // direction.
        Assert.Equal("2+", file["Controls"]["Gamepad"]["MoveForward"].Value);
        Assert.Equal(1920, file["Video"]["Resolution"]["Width"].IntValue);
        Assert.Equal("English", file["UI"]["Language"].Value);
    }

    [Fact]
    public void EditedValuesLoadBackAndMissingOptionalKeysKeepTheirDefaults()
    {
        // An empty replacement removes a whole line, tabs and newline included, so that key is
        // missing from the file.
        GameConfig config = StartWithEdits(
            "MusicVolume = 0.6", "MusicVolume = 0.25",
            "Language = English", "Language = Dutch",
            "MoveForward = 2+", "MoveForward = 3-",
            "\t\tFieldOfView = 70\n", "",
            "\t\tDeadZone = 0.2\n", "",
            "\tSpeedrunner = False\n", "");

        Assert.Equal(0.25f, config.Audio.MusicVolume);
        Assert.Equal("Dutch", config.UI.Language);
        // "3-" loads as axis index 3 with direction -1.
        Assert.Equal(3, config.Controls.Gamepad.MoveForward.Index);
        Assert.Equal(-1, config.Controls.Gamepad.MoveForward.Direction);
        // The removed FieldOfView, DeadZone and Speedrunner lines load as 70, 0.2 and false.
        Assert.Equal(70f, config.Video.Advanced.FieldOfView);
        Assert.Equal(0.2f, config.Controls.Gamepad.DeadZone);
        Assert.False(config.Gameplay.Speedrunner);
    }

    [Fact]
    public void AFileMissingARequiredKeyIsRewrittenKeepingWhatLoadedBeforeIt()
    {
        // Without AutoJump, the values read before it keep their edits, while Language, read after
        // it, stays English; the file is then rewritten with AutoJump False and the edited forward
        // key.
        GameConfig config = StartWithEdits(
            "MusicVolume = 0.6", "MusicVolume = 0.25",
            "MoveForward = w", "MoveForward = up",
            "\tAutoJump = False\n", "",
            "Language = English", "Language = Dutch");

        Assert.Equal(0.25f, config.Audio.MusicVolume);
        Assert.Equal("up", config.Controls.KeyboardMouse.MoveForward);
        Assert.Equal("English", config.UI.Language);
        UJeli rewritten = UJeli.Load("Parallax.ini");
        Assert.Equal("False", rewritten["Gameplay"]["AutoJump"].Value);
        Assert.Equal("up", rewritten["Controls"]["KeyboardMouse"]["MoveForward"].Value);
    }

    [Fact]
    public void UJeliParsesNestedSectionsCommentsBlankLinesAndSplitsAtTheFirstEquals()
    {
        // Each tab is one level of depth, comment and blank lines are skipped, a key splits at its
        // first = only, and a line without = is a child with no value.
        UJeli tree = UJeli.Parse("Top\n\t// a comment\n\tInner\n\n\t\tkey = b = c\n\t\tflag\n\tnext = 2\nSecond = x\n");

        Assert.Equal(new[] { "Top", "Second" }, tree.ChildNames);
        Assert.Equal(new[] { "Inner", "next" }, tree["Top"].ChildNames);
        Assert.Equal("b = c", tree["Top"]["Inner"]["key"].Value);
        Assert.True(tree["Top"]["Inner"].HasChild("flag"));
        Assert.Equal(2, tree["Top"]["next"].IntValue);
        Assert.Equal("x", tree["Second"].Value);

        // A line two tabs deeper is one level down; lines outdented between levels go under the
        // nearer one; a line outdented past the first top-level line ends the tree.
        tree = UJeli.Parse("A\n\t\tB\n\tC\n\t\t\tD\nE\n");
        Assert.Equal(new[] { "A", "E" }, tree.ChildNames);
        Assert.Equal(new[] { "B", "C" }, tree["A"].ChildNames);
        Assert.Equal(new[] { "D" }, tree["A"]["C"].ChildNames);
        // Here A is the first top-level line at one tab; B, at three tabs, goes under it, and C,
        // at no tabs, ends the tree.
        tree = UJeli.Parse("\tA\n\t\t\tB\nC\n");
        Assert.Equal(new[] { "A" }, tree.ChildNames);
        Assert.Equal(new[] { "B" }, tree["A"].ChildNames);
    }

    [Fact]
    public void UJeliWriteThenParseGivesTheSameTreeInAnyCulture()
    {
        var tree = new UJeli();
        UJeli section = tree.AddChild("Section");
        // Values are written under a culture with a comma decimal separator and parsed under the
        // test's own culture, so matching text and values show the format doesn't depend on
        // culture.
        InCulture(new CultureInfo("de-DE"), () =>
        {
            section.AddChild("Colour", new Color(0.5f, 0.25f, 1f));
            section.AddChild("Position", new Vector3(1, 2, 3)).AddChild("Nested", "deep");
            section.AddChild("Scale").FloatValue = 0.5f;
            section.AddChild("Saved").TimeValue = new System.DateTime(2026, 12, 13, 14, 30, 0);
        });

        tree.AddChild("Flag", true);

        UJeli parsed = UJeli.Parse(tree.ToString());

        // Writing the parsed tree again must give exactly the same text as the first write.
        Assert.Equal(tree.ToString(), parsed.ToString());
        Assert.Equal(new Color(0.5f, 0.25f, 1f), parsed["Section"]["Colour"].ColorValue);
        Assert.Equal(new Vector3(1, 2, 3), parsed["Section"]["Position"].Vector3Value);
        Assert.Equal("deep", parsed["Section"]["Position"]["Nested"].Value);
        Assert.Equal(0.5f, parsed["Section"]["Scale"].FloatValue);
        Assert.Equal(new System.DateTime(2026, 12, 13, 14, 30, 0), parsed["Section"]["Saved"].TimeValue);
        Assert.True(parsed["Flag"].BoolValue);
    }
}
