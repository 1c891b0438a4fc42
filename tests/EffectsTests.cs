/*
 * Drives the running game through Host and Driver, then reads back what the camera effects and
 * smaller behaviours leave on shared objects: the Soften material (read by reflection), the
 * ColorRamp material, the ruler's generated mesh, audio volumes, wiper tile scales, sprite names
 * and transforms. Every test except the snapping one first reaches the home page or a level
 * through GameTest's helpers. It then changes config fields or input and steps frames before
 * asserting.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The camera effects and the smaller behaviours, as the game joins them: what they set on
/// materials, meshes, volumes and transforms.
/// </summary>
public class EffectsTests : GameTest
{
    static Material SoftenMaterial(Soften soften)
    {
        // Read once and reused. The checks after later frames rely on Soften keeping this same
        // material object.
        return (Material)typeof(Soften).GetField("_material", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(soften);
    }

    [Fact]
    public void SoftenBlursWithTheMenusTheConfiguredOrTheDrunkIntensity()
    {
        StartToHome();
        Soften soften = Camera.main.GetComponent<Soften>();
        // This value only takes effect once Controls.IsDrunk is true, further down.
        soften.DrunkIntensity = 0.8f;
        GameAdvancedVideoConfig advanced = Game.Instance.Config.Video.Advanced;
        Material material = SoftenMaterial(soften);
        // Counted before the frame, so the check below can show that the frame returned every
        // temporary render texture it took.
        int temporaries = RenderTexture.TemporaryCount;

        Host.Frame();
        // The expected value is Spread * 0.5 + (Iterations - 1). For example, a spread of 2 with 3
        // iterations would give 1 + 2 = 3.
        Assert.Equal(soften.Spread * 0.5f + (soften.Iterations - 1), material.GetVector("_BlurParams").x);
        Assert.Equal(temporaries, RenderTexture.TemporaryCount);
        // While the menu shows, the menu's intensity is used and the vignette is the clear
        // texture.
        Assert.Equal(GameMenu.Instance.MenuSoftenIntensity, material.GetFloat("_Intensity"));
        Assert.Same(soften.ClearTexture, material.GetTexture("_Vignette"));

        GameMenu.Instance.Hide();
        Host.Frame();
        Assert.Equal(0.5f, material.GetFloat("_Intensity"));
        Assert.Same(soften.VignetteTexture, material.GetTexture("_Vignette"));

        // These config fields take effect on the next frame without Apply. With both off, the
        // intensity drops to 0 and the vignette clears.
        advanced.BlurEdges = false;
        advanced.Soften = false;
        Host.Frame();
        Assert.Equal(0f, material.GetFloat("_Intensity"));
        Assert.Same(soften.ClearTexture, material.GetTexture("_Vignette"));

        // Being drunk overrides both disabled settings, giving DrunkIntensity and the vignette.
        Controls.IsDrunk = true;
        Host.Frame();
        Assert.Equal(0.8f, material.GetFloat("_Intensity"));
        Assert.Same(soften.VignetteTexture, material.GetTexture("_Vignette"));

        Controls.IsDrunk = false;
        advanced.Apply();
        // Only Apply, with both settings off and not drunk, turns the component itself off.
        Assert.False(soften.enabled);
    }

    [Fact]
    public void ColorRampTakesTheActiveSchemesColours()
    {
        StartToHome();
        ColorRamp ramp = Camera.main.GetComponent<ColorRamp>();
        ColorScheme[] schemes = ColorManager.Instance.ColorSchemes;

        // These first checks show the default config uses scheme 1. Switching to 0 needs Apply and
        // one frame.
        Assert.Equal(schemes[1].PositiveColor, ramp.Material.GetColor("_PosColor"));
        Assert.Equal(schemes[1].NegativeColor, ramp.Material.GetColor("_NegColor"));

        Game.Instance.Config.Video.Advanced.ColorSchemeIndex = 0;
        Game.Instance.Config.Video.Advanced.Apply();
        Host.Frame();

        Assert.Equal(schemes[0].PositiveColor, ramp.Material.GetColor("_PosColor"));
        Assert.Equal(schemes[0].NegativeColor, ramp.Material.GetColor("_NegColor"));
    }

    [Fact]
    public void TurningTheCameraRaisesTheRulerTickersNearestTheTurnAndTheySettleBack()
    {
        EnterLevel("A1");
        Ruler ruler = Object.FindObjectOfType<Ruler>();
        Mesh mesh = Object.FindObjectOfType<RulerRing>().PositiveImage.sharedMesh;
        int ringVertices = ruler.NumTickers * 2;
        // The ring takes 2 vertices per ticker, then each ticker has a 4-vertex quad. Height is
        // the quad's first vertex y minus its third. With 64 tickers, for example, ticker 3's quad
        // starts at 128 + 12 = 140.
        System.Func<int, float> height = i => mesh.vertices[ringVertices + i * 4].y - mesh.vertices[ringVertices + i * 4 + 2].y;
        System.Func<float> highest = () => Enumerable.Range(0, ruler.NumTickers).Max(height);

        Assert.Equal(ruler.NumTickers * 6, mesh.vertices.Length);
        Host.Frames(30);
        // Thirty idle frames let the tickers settle, so this is the baseline height.
        float resting = highest();

        Host.SetAxis("Mouse X", 1f);
        Host.Frames(5);
        float turning = highest();
        int raised = Enumerable.Range(0, ruler.NumTickers).OrderBy(height).Last();
        Host.SetAxis("Mouse X", 0f);

        Assert.True(turning > ruler.MaxTickerHeight);
        // Ticker i points -360 * i / NumTickers degrees about up from +x. With 64 tickers, ticker
        // 16 gives -90 degrees, which is +z. That direction must lie within 30 degrees of the
        // bump.
        Vector3 tickerDirection = Quaternion.AngleAxis(-360f * raised / ruler.NumTickers, Vector3.up) * Vector3.right;
        Assert.True(Vector3.Angle(tickerDirection, ruler.BumpDirection) < 30f);

        // After 150 idle frames, the speed scale is back near 1 and the tickers are back near
        // their resting height.
        Host.Frames(150);
        Assert.InRange(ruler.BumpSpeedScale, 1f, 1.05f);
        Assert.InRange(highest(), resting, ruler.MaxTickerHeight * 1.05f);
    }

    [Fact]
    public void MusicFollowsTheSettingsFadesForALevelAndForAnImmersiveDialog()
    {
        StartToHome();
        AudioSource music = MusicManager.Instance.audio;
        Assert.Equal(0.6f, music.volume, 3);

        Game.Instance.Config.Audio.MusicVolume = 0.3f;
        Game.Instance.Config.Audio.Apply();
        // Each Frames(1f) steps about one second. Every fade must finish within it for the
        // three-decimal check to pass.
        Frames(1f);
        Assert.Equal(0.3f, music.volume, 3);

        GameMenu.Instance.ShowYesNoDialog("exit", null, () => { }, 0, true);
        Frames(1f);
        Assert.Equal(0f, music.volume, 3);
        GameMenu.Instance.CancelDialog();
        Frames(1f);
        Assert.Equal(0.3f, music.volume, 3);

        // Going to a level fades the music to 0 until the level has started, then back to the
        // configured 0.3.
        Game.Instance.GoToLevel("A1");
        Frames(1f);
        Assert.Equal(0f, music.volume, 3);
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started, 400));
        Frames(1f);
        Assert.Equal(0.3f, music.volume, 3);
    }

    [Fact]
    public void TheWiperClosesAndOpensItsTilesAndTheWipedSourceFollows()
    {
        StartToHome();
        Game.Instance.GoToLevel("A1");
        // Part way through the opening wipe, the ambience volume is also part way.
        Assert.True(Host.RunUntil(() => Level.Instance != null && Wiper.Instance.Openness > 0.3f, 1000));
        Host.Frame();
        AudioSource ambience = GameObject.Find("ambience").audio;
        Assert.InRange(ambience.volume, 0.3f, 0.9f);
        Assert.True(Host.RunUntil(() => Player.Instance.HasMoveControl, 1000));
        Assert.Equal(1f, ambience.volume);
        Wiper wiper = Wiper.Instance;
        RectTransform[] tiles = wiper.TileBordersGrid.GetComponentsInChildren<RectTransform>().Where(t => t.name == "tile_border").ToArray();
        // The grid holds 16 by 9 tile borders. An open wiper keeps each at zero scale.
        Assert.Equal(16 * 9, tiles.Length);
        Assert.All(tiles, t => Assert.Equal(Vector3.zero, t.localScale));

        wiper.Close();
        // Halfway through a close, both openness and ambience sit near 0.5. The extra 0.04 seconds
        // below covers Frames rounding seconds to whole frames.
        Frames(wiper.WipeDuration / 2);
        Assert.InRange(wiper.Openness, 0.4f, 0.6f);
        Assert.InRange(ambience.volume, 0.4f, 0.6f);
        Frames(wiper.WipeDuration / 2 + 0.04f);
        Assert.All(tiles, t => Assert.Equal(Vector3.one, t.localScale));

        // ForceOpen and ForceClose set the scales at once, with no frame stepped.
        wiper.ForceOpen();
        Assert.All(tiles, t => Assert.Equal(Vector3.zero, t.localScale));
        wiper.ForceClose();
        Assert.All(tiles, t => Assert.Equal(Vector3.one, t.localScale));
        wiper.Open();
        Frames(wiper.WipeDuration + 0.04f);
        Assert.All(tiles, t => Assert.Equal(Vector3.zero, t.localScale));

        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => GameMenu.Instance.IsShowing, 100));
        Host.Frame();
        // The pause menu silences the ambience, and resuming restores it to 1.
        Assert.Equal(0f, ambience.volume);
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Paused, 100));
        Driver.Hold(1, "escape");
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Started, 100));
        Host.Frame();
        Assert.Equal(1f, ambience.volume);
    }

    [Fact]
    public void TheLoadingScreensHeroWalksThroughItsFirstFourSprites()
    {
        StartToHome();
        Hero hero = Game.Instance.transform.FindChild("loading_screen").GetComponent<Hero>();

        Game.Instance.GoToLevel("A1");
        Assert.True(Host.RunUntil(() => hero.gameObject.activeInHierarchy, 100));
        var shown = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 25; i++)
        {
            Host.Frame();
            shown.Add(hero.Body.sprite.name);
        }

        // Distinct keeps first-seen order, and the last name is appended to show the wrap. Five
        // frames of walk_1 in 25 means each sprite holds 5 frames: walk_0, 1, 2, 3, then walk_0
        // again.
        Assert.Equal(new[] { "walk_0", "walk_1", "walk_2", "walk_3", "walk_0" }, shown.Distinct().Concat(new[] { shown.Last() }).ToArray());
        Assert.Equal(5, shown.Count(s => s == "walk_1"));
    }

    [Fact]
    public void AnInterfaceSoundPlaysItsClip()
    {
        StartToHome();
        InterfaceSound sound = Object.FindObjectOfType<InterfaceSound>();

        Assert.True(Driver.Click("play_button"));

        // Any AudioSource may be the one playing; it only needs the sound's clip.
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip == sound.Clip && a.isPlaying);
    }

    [Fact]
    public void SnapToGridSnapsToTheHalfUnitGridAndRightAngles()
    {
        var go = new GameObject("snapped");
        go.transform.localPosition = new Vector3(0.3f, 1.26f, -0.74f);
        go.transform.rotation = Quaternion.Euler(10, 95, 181);

        // Positions round to the nearest 0.5: 0.3 to 0.5, 1.26 to 1.5, and -0.74 to -0.5. The
        // rotation must match (0, 90, 180), that is, each angle of (10, 95, 181) at its nearest
        // multiple of 90, within two decimals of a degree.
        go.transform.SnapToGrid();

        Assert.Equal(new Vector3(0.5f, 1.5f, -0.5f), go.transform.localPosition);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 90, 180), go.transform.rotation), 2);
    }

    [Fact]
    public void TheBackgroundKeepsTheLevelsOffsetAndFarnessAsItFollowsTheCamera()
    {
        Level level = EnterLevel("A1");
        BackgroundObject background = Object.FindObjectOfType<BackgroundObject>();

        Assert.Equal(level.BackgroundOffset, background.Offset);
        Assert.Equal(level.BackgroundFarnessOverride, background.FarnessFactor);
        Driver.Hold(20, "w");
        Host.Frames(20);

        // Both values come from the level: camera position times farness, plus offset.
        Assert.Equal(Camera.main.transform.position * level.BackgroundFarnessOverride + level.BackgroundOffset, background.transform.position);
    }
}
