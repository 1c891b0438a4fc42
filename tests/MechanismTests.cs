/*
 * Drives levels A2, A3 and A4 through the test host and input driver, then checks the mechanisms'
 * state after stepping frames: a terminal's pulses through the wire network and the bridge they
 * turn, pulse motion on each wire shape and the hand-off between wires, a gate's two rifts and
 * their cameras, and the booster's throw. Each test enters a level and finds its pieces in the
 * scene by type or name. It then feeds keys or calls methods directly, and runs fixed frames or
 * waits with RunUntil for a condition before asserting. Timed expectations assume 0.02 s a frame,
 * so 5, 6 and 7 frames stand for 0.1, 0.12 and 0.14 s.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level mechanisms: terminals, wires, pulses and flippers; rifts and gates; boosters.
/// </summary>
public class MechanismTests : GameTest
{
    /// <summary>
    /// Returns the first wire in the loaded scene with the given shape; First throws if there is
    /// none, so callers depend on A2 holding every shape they ask for.
    /// </summary>
    static Wire WireOf(WireShape shape)
    {
        return Object.FindObjectsOfType<Wire>().First(w => w.Shape == shape);
    }

    static Pulse NewPulse()
    {
        // Instantiate's result is cast to GameObject to reach GetComponent; the new pulse moves
        // only once a test hands it to a wire through AcceptIncomingPulse.
        return (Object.Instantiate(Resources.Load<GameObject>("pulse")) as GameObject).GetComponent<Pulse>();
    }

    [Fact]
    public void UsingATerminalSendsPulsesThatSplitPowerTheFlipperAndEnd()
    {
        Level level = EnterLevel("A2");
        Terminal terminal = Object.FindObjectOfType<Terminal>();
        Transform bridge = GameObject.Find("bridge").transform;
        Transform deck = bridge.FindChild("deck");
        Quaternion stowed = bridge.rotation;

        // Ten frames let the player's focus land on the terminal near A2's spawn before its focus
        // state and the HUD prompt are read.
        Host.Frames(10);
        Assert.Same(terminal, Player.Instance.FocusedTerminal);
        Assert.True(terminal.IsFocused);
        Assert.True(terminal.Openness > 0.1f);
        Assert.Equal("Use:  Left Mouse Button", HUD.Instance.Instructions.GetComponentInChildren<UnityEngine.UI.Text>().text);

        // ShowActions is set before the use so the HUD counter appears; "1 / 1" is one activation
        // against A2's one required action.
        Game.Instance.Config.Gameplay.ShowActions = true;
        Driver.Hold(1, "mouse 0");
        Assert.Equal(1, level.Statistics.NumTerminalActivations);
        Assert.True(Terminal.IsNetworkBusy);
        Host.Frame();
        Assert.Equal("1 / 1", HUD.Instance.ActionsText.text);
        Assert.NotEqual(Quaternion.identity, HUD.Instance.Crosshair.transform.localRotation);

        // The network must hold two live pulses at once before it goes idle; once it is idle, no
        // pulse may remain.
        Assert.True(Host.RunUntil(() => Object.FindObjectsOfType<Pulse>().Length == 2, 60));
        Assert.True(Host.RunUntil(() => !Terminal.IsNetworkBusy, 60));
        Assert.Empty(Object.FindObjectsOfType<Pulse>());
        Assert.Equal(3, Pulse.Generation);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.name == "burst" && a.isPlaying);

        // Half a turn about the axle lays the deck over the gap.
        Frames(1.2f);
        // The angle is compared to one decimal place; the bridge's pivot stays at its spawn
        // position while its deck child ends up at height -0.1 across the gap.
        Assert.Equal(180f, Quaternion.Angle(stowed, bridge.rotation), 1);
        Assert.Equal(new Vector3(5, 2.65f, 5), bridge.position);
        Assert.Equal(new Vector3(0, -0.1f, 5), deck.position);

        // Each use's bursts start again from pitch 1.
        Driver.Hold(1, "mouse 0");
        Assert.True(Host.RunUntil(() => !Terminal.IsNetworkBusy, 60));
        // Each use gives three bursts, each pitched 1.25 times the one before: 1, then 1 × 1.25 =
        // 1.25, then 1.25 × 1.25 = 1.5625.
        Assert.Equal(new[] { 1f, 1.25f, 1.5625f }, Object.FindObjectsOfType<AudioSource>().Where(a => a.name == "burst").Select(a => a.pitch).OrderBy(p => p));
    }

    [Fact]
    public void ARespawnClearsThePulsesAndStopsTheFlip()
    {
        Level level = EnterLevel("A2");
        Transform bridge = GameObject.Find("bridge").transform;
        Quaternion stowed = bridge.rotation;
        Host.Frames(10);
        Driver.Hold(1, "mouse 0");
        Frames(0.5f);

        level.RespawnPlayer(PlayerCauseOfDeath.OutOfBounds);
        Frames(0.5f);
        // Half a second after the respawn the bridge is still off its stowed rotation; 0.1 s later
        // it is back, and the further 1.5 s shows no flip starts again.
        Assert.NotEqual(stowed, bridge.rotation);
        Frames(0.1f);

        Assert.Empty(Object.FindObjectsOfType<Pulse>());
        Assert.False(Terminal.IsNetworkBusy);
        Assert.Equal(stowed, bridge.rotation);
        Frames(1.5f);
        Assert.Equal(stowed, bridge.rotation);
        Assert.Equal(PlayerLifeState.Alive, Player.Instance.LifeState);
    }

    [Fact]
    public void APulseFollowsEachWireShapeAtItsPace()
    {
        EnterLevel("A2");
        Wire line = WireOf(WireShape.Line), turn = WireOf(WireShape.Turn), slope = WireOf(WireShape.Slope), split = WireOf(WireShape.Split);

        Pulse onLine = NewPulse();
        // Only the line's pace is halved; the turn and slope keep the 11 units/s that theta below
        // is built on.
        line.PulseSpeedFactor = 0.5f;
        line.AcceptIncomingPulse(onLine, line.transform.forward);
        Pulse onTurn = NewPulse();
        turn.AcceptIncomingPulse(onTurn, turn.transform.forward);
        Pulse onSlope = NewPulse();
        slope.AcceptIncomingPulse(onSlope, slope.transform.forward);
        Host.Frames(5);

        // 0.1 s: half pace along the line; 0.1 s of a quarter circle of radius 1 at 11 units/s.
        float theta = 0.1f * 11f;
        // The line's pulse starts at z 3 and moves 0.1 × 11 × 0.5 = 0.55 along z at height 0.65.
        Assert.Equal(new Vector3(1, 0.65f, 3 + 0.55f), onLine.transform.position);
        // With theta = 1.1 rad, the local point (1 - cos θ, 0, sin θ - 1) starts at (0, 0, -1) and
        // bends toward +x around the centre (1, 0, -1) at radius 1.
        Assert.Equal(turn.transform.TransformPoint(new Vector3(1 - Mathf.Cos(theta), 0, Mathf.Sin(theta) - 1)), onTurn.transform.position);
        // The slope follows the same arc in the y-z plane around (0, 1, -1), so it rises instead
        // of turning sideways.
        Assert.Equal(slope.transform.TransformPoint(new Vector3(0, 1 - Mathf.Cos(theta), Mathf.Sin(theta) - 1)), onSlope.transform.position);
        Assert.True(onSlope.transform.position.y > 0.65f + 0.1f);

        // The first three pulses are destroyed so that the later FindObjectsOfType sees only the
        // split's halves.
        Object.Destroy(onLine.gameObject);
        Object.Destroy(onTurn.gameObject);
        Object.Destroy(onSlope.gameObject);
        Pulse onSplit = NewPulse();
        split.AcceptIncomingPulse(onSplit, split.transform.forward);
        Host.Frames(6);

        // The arm takes 1/11 s; the two halves then run 0.12 - 1/11 s apart from the centre.
        Assert.True(onSplit == null);
        Pulse[] halves = Object.FindObjectsOfType<Pulse>().OrderBy(p => p.transform.position.x).ToArray();
        Assert.Equal(2, halves.Length);
        // Each half is (0.12 - 0.0909) × 11 ≈ 0.32 units from the split's centre; sorting by x
        // puts the left half first.
        float apart = (0.12f - 1f / 11f) * 11f;
        Assert.Equal(split.transform.position + Vector3.left * apart, halves[0].transform.position);
        Assert.Equal(split.transform.position + Vector3.right * apart, halves[1].transform.position);
    }

    [Fact]
    public void APulseIsHandedOnWithItsLeftoverTimeOrDestroyedAtAnOpenEnd()
    {
        EnterLevel("A2");
        Wire line = WireOf(WireShape.Line), turn = WireOf(WireShape.Turn);
        Pulse pulse = NewPulse();

        line.AcceptIncomingPulse(pulse, line.transform.forward);
        Host.Frames(7);

        // 1/11 s on the line; the turn starts with what was left of the 0.1 s it had run.
        float theta = (0.14f - 1f / 11f) * 11f;
        // θ = (0.14 - 0.0909) × 11 ≈ 0.54 rad; the position matches only if the leftover time on
        // the line is carried into the turn.
        Assert.Equal(turn.transform.TransformPoint(new Vector3(1 - Mathf.Cos(theta), 0, Mathf.Sin(theta) - 1)), pulse.transform.position);

        var loose = new GameObject("loose_wire");
        loose.transform.position = new Vector3(10, 10, 10);
        loose.SetDimension(Dimension.Positive);
        Wire looseWire = loose.AddComponent<Wire>();
        looseWire.Shape = WireShape.Line;
        // A lone wire far from the level, with ends at z ±0.5 and nothing connected to the far
        // end, so a pulse entering it has nowhere to go.
        looseWire.Connections = new[] { new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0.5f) };
        // One frame lets Unity run the new component's Start before a pulse is fed in.
        Host.Frame();
        Pulse lost = NewPulse();
        looseWire.AcceptIncomingPulse(lost, Vector3.forward);

        Assert.True(Host.RunUntil(() => lost == null, 10));
    }

    [Fact]
    public void CrossingAGateFromTheFrontMovesThePlayerIntoTheOtherDimension()
    {
        Level level = EnterLevel("A3");
        Gate gate = Object.FindObjectOfType<Gate>();
        LevelCamera levelCamera = LevelCamera.Instance;
        int crossed = 0;
        // Counts only the positive rift's Crossed events; the event's arguments are ignored.
        gate.PositiveRift.Crossed += (rift, crosser, from, to) => crossed++;

        // Each rift's camera draws the neutral layers plus the other side's layer, 9 for the
        // positive rift and 8 for the negative, over the other side's background colour.
        Assert.Equal((int)levelCamera.NeutralCullingMask | 1 << 9, gate.PositiveRift.RiftCamera.cullingMask);
        Assert.Equal(levelCamera.NegativeBackgroundColor, gate.PositiveRift.RiftCamera.backgroundColor);
        Assert.Equal((int)levelCamera.NeutralCullingMask | 1 << 8, gate.NegativeRift.RiftCamera.cullingMask);
        Assert.Equal(levelCamera.PositiveBackgroundColor, gate.NegativeRift.RiftCamera.backgroundColor);

        Driver.Hold(60, "w");
        Host.Frames(2);

        Assert.Equal(Dimension.Negative, Player.Instance.GetDimension());
        Assert.Equal(1, crossed);
        Assert.Equal(1, level.Statistics.NumRiftCrossings);
        // After crossing, the main camera takes the mask and background the positive rift's camera
        // had, so layer 9 is the negative side's.
        Assert.Equal((int)levelCamera.NeutralCullingMask | 1 << 9, Camera.main.cullingMask);
        Assert.Equal(levelCamera.NegativeBackgroundColor, Camera.main.backgroundColor);
        // The ambience ratio is caught mid-blend and has to fall over the next second; the
        // vignette is the lerp between the negative and positive colours at that ratio.
        float ratio = DimensionalAmbience.Instance.RatioSmoothedDimension;
        Assert.InRange(ratio, 0.01f, 0.99f);
        Frames(1f);
        Assert.True(DimensionalAmbience.Instance.RatioSmoothedDimension < ratio);
        Assert.Equal(Color.Lerp(HUD.Instance.NegativeVignetteColor, HUD.Instance.PositiveVignetteColor, DimensionalAmbience.Instance.RatioSmoothedDimension), HUD.Instance.Vignette.color);
        Assert.True(Player.Instance.IsGrounded);
    }

    [Fact]
    public void ARiftIsSolidOutsideItsRadiusAndChangesNothingFromBehind()
    {
        Level level = EnterLevel("A3");
        Gate gate = Object.FindObjectOfType<Gate>();
        // Raising the gate by 0.8 puts the player's path outside the rift's radius, where it
        // blocks the walk short of z 3.
        gate.transform.position += Vector3.up * 0.8f;

        Driver.Hold(60, "w");
        Assert.True(Player.Instance.transform.position.z < 3);

        gate.transform.position -= Vector3.up * 0.8f;
        // With the positive rift off, the player meets only the negative rift, from behind;
        // passing it must change neither the dimension nor the crossing count.
        gate.PositiveRift.gameObject.SetActive(false);
        Host.SetKey("w", true);
        Assert.True(Host.RunUntil(() => Player.Instance.transform.position.z > 3.2f, 30));
        Host.SetKey("w", false);
        Host.Frames(2);

        Assert.Equal(Dimension.Positive, Player.Instance.GetDimension());
        Assert.Equal(0, level.Statistics.NumRiftCrossings);

        // A destroyed rift takes its camera and texture with it.
        RenderTexture texture = gate.NegativeRift.RiftCamera.targetTexture;
        Object.Destroy(gate.gameObject);
        Host.Frames(2);
        Assert.True(Camera.main.transform.FindChild("rift_camera") == null);
        Assert.True(texture == null);
    }

    [Fact]
    public void JumpingOverTheGateLeavesThePlayerPositiveToFallThroughTheNegativeTiles()
    {
        Level level = EnterLevel("A3");

        // Twenty-five frames of walking, then five with jump held, carry the player over the gate
        // without a crossing; the player falls, dies and respawns at z 1 ± 0.1.
        Driver.Hold(25, "w");
        Driver.Hold(5, "w", "space");
        Assert.True(Host.RunUntil(() => level.Statistics.NumDeaths == 1 && Player.Instance.HasMoveControl, 300));

        Assert.Equal(0, level.Statistics.NumRiftCrossings);
        Assert.InRange(Player.Instance.transform.position.z, 0.9f, 1.1f);
    }

    [Fact]
    public void ABoosterThrowsThePlayerAlongItsArcToLand()
    {
        Level level = EnterLevel("A4");
        Booster booster = Object.FindObjectOfType<Booster>();
        Player player = Player.Instance;
        int used = 0;
        booster.Used += b => used++;

        Host.SetKey("w", true);
        // The key is held only until the boost starts; by then the booster has fired once and move
        // control is gone.
        Assert.True(Host.RunUntil(() => player.IsBoosting, 60));
        Host.SetKey("w", false);
        Assert.Equal(1, used);
        Assert.Equal(1, level.Statistics.NumBoosts);
        Assert.False(player.HasMoveControl);

        float highest = 0;
        // The lambda keeps the peak height seen on each frame until the boost ends; the peak must
        // pass 0.45 + 0.3.
        Assert.True(Host.RunUntil(() => { highest = Mathf.Max(highest, player.transform.position.y); return !player.IsBoosting; }, 100));
        Assert.True(highest > 0.45f + 0.3f);
        Assert.True(player.transform.position.z > 6.5f);

        // Landing gives control back; the later walk past z 8 must not count a second boost.
        Assert.True(Host.RunUntil(() => player.IsGrounded, 50));
        Assert.True(player.HasMoveControl);
        Driver.Hold(20, "w");
        Assert.True(player.transform.position.z > 8);
        Assert.Equal(1, level.Statistics.NumBoosts);
    }

    [Fact]
    public void HittingAWallAfterTheFirstMomentEndsTheBoost()
    {
        EnterLevel("A4");
        Player player = Player.Instance;
        var wall = new GameObject("wall");
        // The wall is 0.2 thick and centred at z 5.5, so its near face is at z 5.4, across the
        // boost's path.
        wall.transform.position = new Vector3(0, 1, 5.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(3, 4, 0.2f);

        Host.SetKey("w", true);
        Assert.True(Host.RunUntil(() => player.IsBoosting, 60));
        Host.SetKey("w", false);
        float boostStart = Time.time;
        Assert.True(Host.RunUntil(() => !player.IsBoosting, 100));

        // The boost runs past 0.2 s before the wall ends it, with the player short of z 5.2 and
        // able to move again.
        Assert.True(Time.time - boostStart > 0.2f);
        Assert.True(player.transform.position.z < 5.2f);
        Assert.True(player.HasMoveControl);
    }

    [Fact]
    public void TheSecondLevelIsPerfectWithItsRequiredActivationsOnly()
    {
        // Without the bridge the gap can't be crossed.
        Level level = EnterLevel("A2");
        Driver.Hold(150, "w");
        Assert.True(Host.RunUntil(() => level.Statistics.NumDeaths == 1 && Player.Instance.HasMoveControl, 300));
        // The respawn after the fall into the gap lands at z 2 ± 0.1.
        Assert.InRange(Player.Instance.transform.position.z, 1.9f, 2.1f);

        level.Retry();
        Assert.True(Host.RunUntil(() => Level.Instance.State == LevelState.Started && Player.Instance.HasMoveControl, 400));
        Host.Frames(10);
        // One use matches A2's one required action, so reaching the summary marks level index 1
        // perfect.
        Driver.Hold(1, "mouse 0");
        Frames(2.5f);
        Driver.Hold(150, "w");
        Assert.True(Host.RunUntil(() => GameMenu.Instance.CurrentPageID == "summary", 300));
        Assert.True(Game.Instance.PlayerProfile.IsLevelPerfect(1));

        // The flag is cleared so the next run shows whether it gets set again.
        Game.Instance.PlayerProfile.SetLevelPerfect(1, false);
        Assert.True(Driver.Click("retry_button"));
        Assert.True(Host.RunUntil(() => Level.Instance != null && Level.Instance.State == LevelState.Started && Player.Instance.HasMoveControl, 400));
        // Each use turns the bridge: the third lays it again.
        Host.Frames(10);
        // Two frames between uses; three activations are over the one required, so this finish is
        // not perfect.
        for (int i = 0; i < 3; i++)
        {
            Driver.Hold(1, "mouse 0");
            Host.Frames(2);
        }

        Assert.Equal(3, Level.Instance.Statistics.NumTerminalActivations);
        Frames(2.5f);
        Driver.Hold(150, "w");
        Assert.True(Host.RunUntil(() => GameMenu.Instance.CurrentPageID == "summary", 300));

        Assert.False(Game.Instance.PlayerProfile.IsLevelPerfect(1));
        // Completing A2 still records its index, 1, as the highest completed.
        Assert.Equal(1, Game.Instance.PlayerProfile.HighestCompletedLevelIndex);
    }
}
