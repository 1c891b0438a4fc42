/*
 * Checks the level registry read at the start, which levels are open given the player's progress,
 * and how PlayerProfile keeps perfect flags, stats and the highest completed level in PlayerPrefs.
 * The registry's figures fit 32 levels in chapters A to D of eight each. The profile tests use
 * separate PlayerProfile objects to show that values reach PlayerPrefs only through Save and are
 * read back only through Load.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The level registry Game reads from levels.txt, level availability, and the player's profile.
/// </summary>
public class ProgressTests : GameTest
{
    [Fact]
    public void TheRegistryComesFromTheLevelsFile()
    {
        Driver.Start();
        Game game = Game.Instance;

        Assert.Equal(32, game.LevelNameRegistry.Length);
        Assert.Equal("A1", game.GetLevelName(0));
        Assert.Equal("D8", game.GetLevelName(31));
        Assert.Equal("C4", game.GetLevelName(2, 3));
        // Chapter 2, level 3 is 2 × 8 + 3 = 19, and B2 is 1 × 8 + 1 = 9; an unknown name gives -1.
        Assert.Equal(19, game.GetLevelIndex(2, 3));
        Assert.Equal(9, game.GetLevelIndex("B2"));
        Assert.Equal(-1, game.GetLevelIndex("Z9"));
        Assert.Equal(1, game.GetLevelRequiredActions("A2"));
        Assert.Equal(0, game.GetLevelRequiredActions("A1"));
        Assert.Equal('D', game.GetChapterName(3));
        Assert.Equal(2, game.GetChapterIndex(19));
        Assert.Equal(3, game.GetChapterLevelIndex(19));
    }

    [Fact]
    public void ALevelBecomesAvailableWhenTheOneBeforeItIsCompleted()
    {
        StartToHome();
        Game game = Game.Instance;

        Assert.Equal(0, game.PlayerProfile.HighestPlayableLevelIndex);
        Assert.True(game.IsLevelAvailable(0));
        Assert.False(game.IsLevelAvailable(1));
        // -1 means no level after index 0 is open yet.
        Assert.Equal(-1, game.GetNextAvailableLevelIndex(0));

        game.PlayerProfile.HighestCompletedLevelIndex = 0;

        // Completing index 0 makes index 1, one past it, the highest playable.
        Assert.Equal(1, game.PlayerProfile.HighestPlayableLevelIndex);
        Assert.True(game.IsLevelAvailable("A2"));
        Assert.Equal(1, game.GetNextAvailableLevelIndex(0));
        Assert.False(game.IsLevelAvailable(2));
    }

    [Fact]
    public void PerfectFlagsAndStatsAreSavedAndReadBackThroughPlayerPrefs()
    {
        var profile = new PlayerProfile();
        Assert.True(profile.Load());
        Assert.True(profile.OffsetIntStat("JUMPS", 1, 10));
        Assert.True(profile.OffsetFloatStat("DISTANCE", 0.5f, 2f));
        profile.SetLevelPerfect(3, true);
        Assert.True(profile.Save());

        var another = new PlayerProfile();
        // Before its own Load, the second profile doesn't see the flag the first one saved.
        Assert.False(another.IsLevelPerfect(3));
        another.Load();

        Assert.True(another.IsLevelPerfect(3));
        Assert.False(another.IsLevelPerfect(4));
        Assert.Equal(1, another.NumPerfectLevels);
        int jumps;
        float distance;
        Assert.True(another.GetIntStat("JUMPS", out jumps));
        Assert.True(another.GetFloatStat("DISTANCE", out distance));
        // The stats read back as 10 + 1 = 11 and 2 + 0.5 = 2.5.
        Assert.Equal(11, jumps);
        Assert.Equal(2.5f, distance);
    }

    [Fact]
    public void NothingIsReadOrWrittenBeforeLoad()
    {
        PlayerPrefs.SetInt("HIGHEST_COMPLETED_LEVEL_INDEX", 5);
        PlayerPrefs.SetInt("LEVEL_PERFECT_2", 1);
        var profile = new PlayerProfile();

        // Before Load the profile ignores PlayerPrefs and shows -1 with no perfect levels; Save
        // fails, and setting the index leaves PlayerPrefs at 5.
        Assert.Equal(-1, profile.HighestCompletedLevelIndex);
        Assert.False(profile.IsLevelPerfect(2));
        profile.SetLevelPerfect(1, true);
        Assert.False(profile.Save());
        profile.HighestCompletedLevelIndex = 9;
        Assert.Equal(5, PlayerPrefs.GetInt("HIGHEST_COMPLETED_LEVEL_INDEX", -1));

        profile.Load();

        // Load replaces the pre-Load edits with PlayerPrefs' values, so the flag set on level 1 is
        // lost.
        Assert.Equal(5, profile.HighestCompletedLevelIndex);
        Assert.True(profile.IsLevelPerfect(2));
        Assert.False(profile.IsLevelPerfect(1));
    }
}
