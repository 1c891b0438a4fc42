/*
 * Builds every scene and prefab in code and hands each builder to Host under a name; a builder
 * runs only when its scene or prefab is asked for. Register ignores collisions between the two
 * dimension layers, registers the prefabs, then the "game", "splash" and "menu" scenes, then one
 * scene for each level named in the "levels" text asset. Driver.Start calls Register before
 * loading any scene, so the Host.Prefab lookups inside the scene builders find names already
 * registered. The Node, UINode and AddText helpers set each object's layer, parent and size, and
 * Driver.Describe and Driver.Click find several of the objects built here by their names.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The engine's part: lays out in code the objects each scene holds, with the public fields the
/// scene files would set, and registers the scenes and prefabs with the host. Sprites and clips are
/// blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The layer of each dimension, and of the interface.
    /// </summary>
    const int PositiveLayer = 8;
    const int NegativeLayer = 9;
    /// <summary>
    /// Used as a layer index and as a mask: 1 &lt;&lt; UILayer is 32, the mask that limits the
    /// interface camera to this layer.
    /// </summary>
    const int UILayer = 5;

    /// <summary>
    /// Applies the project's physics settings, registers every scene and builds the prefabs.
    /// </summary>
    public static void Register()
    {
        // The two dimensions never touch.
        Physics.IgnoreLayerCollision(PositiveLayer, NegativeLayer);
        // Prefabs go first because BuildGame and BuildLevel ask for "tile_border", "hud", "player"
        // and others by name while they build.
        RegisterPrefabs();

        Host.RegisterScene("game", BuildGame);
        // The splash scene is one object whose SplashScreen lasts one second.
        Host.RegisterScene("splash", () => new GameObject("splash").AddComponent<SplashScreen>().Duration = 1.0f);
        Host.RegisterScene("menu", BuildMenu);

        // Each line holds a level name as its first tab-separated field. A line "A1\tsomething"
        // registers "A1", and Trim also removes a trailing '\r' when the asset has Windows line
        // endings. Blank lines and lines whose name starts with "[" register nothing.
        foreach (string line in Resources.Load<TextAsset>("levels").text.Split('\n'))
        {
            string levelName = line.Split('\t')[0].Trim();

            if (levelName.Length > 0 && !levelName.StartsWith("["))
            {
                // levelName is declared inside the loop, so each lambda captures its own copy and
                // builds the level it was registered for, not the last one read.
                Host.RegisterScene(levelName, () => BuildLevel(levelName));
            }
        }
    }

    #region Helpers

    /// <summary>
    /// SetParent with false keeps the given values local; with a null parent the object sits at the
    /// root, so localPosition is its world position.
    /// </summary>
    static GameObject Node(string name, Transform parent, Vector3 localPosition, int layer = 0)
    {
        var go = new GameObject(name);
        go.layer = layer;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// A default RectTransform has both anchors at its centre, so sizeDelta is the rect's actual
    /// size; the zero defaults give an empty rect.
    /// </summary>
    static GameObject UINode(string name, Transform parent, float width = 0, float height = 0)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = UILayer;
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    static Text AddText(Transform parent, string name, float width = 300, float height = 40)
    {
        return UINode(name, parent, width, height).AddComponent<Text>();
    }

    /// <summary>
    /// The button object takes the given name, which is what Driver.Click matches for "click NAME".
    /// A child Text called "text" shows that same name as the label.
    /// </summary>
    static Button AddButton(Transform parent, string name, UnityAction onClick)
    {
        GameObject go = UINode(name, parent, 300, 50);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        AddText(go.transform, "text").text = name;
        button.onClick.AddListener(onClick);
        return button;
    }

    static Sprite BlankSprite(string name)
    {
        // A 1 by 1 texture with its pivot at the bottom-left corner (Vector2.zero).
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    static AudioClip BlankClip(string name)
    {
        // 4410 mono samples at 44100 Hz is a tenth of a second of silence, not streamed.
        return AudioClip.Create(name, 4410, 1, 44100, false);
    }

    static BoxCollider AddBox(GameObject go, Vector3 center, Vector3 size)
    {
        // The center is in the object's local space, so the box moves and rotates with its
        // transform.
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    #endregion

    #region Prefabs

    static void RegisterPrefabs()
    {
        Host.RegisterPrefab("player", BuildPlayer);
        Host.RegisterPrefab("hud", BuildHud);

        Host.RegisterPrefab("pulse", () =>
        {
            var go = new GameObject("pulse");
            // Spark is made as a separate root object and then moved under the pulse; GetComponent
            // returns the Pulse added on the line before.
            go.AddComponent<Pulse>().Spark = new GameObject("Spark").transform;
            go.GetComponent<Pulse>().Spark.SetParent(go.transform, false);
            return go;
        });

        Host.RegisterPrefab("burst", () =>
        {
            var go = new GameObject("burst");
            go.AddComponent<AudioSource>().clip = BlankClip("burst");
            return go;
        });

        Host.RegisterPrefab("rift_camera", () => new GameObject("rift_camera", typeof(Camera)));
        Host.RegisterPrefab("background", () => new GameObject("background").AddComponent<BackgroundObject>().gameObject);
        Host.RegisterPrefab("tile_border", () => new GameObject("tile_border", typeof(RectTransform), typeof(Image)));
        Host.RegisterPrefab("tile_fill", () => new GameObject("tile_fill", typeof(RectTransform), typeof(Image)));
    }

    static GameObject BuildPlayer()
    {
        var go = new GameObject("player");
        // The 0.8-tall box is centred on the origin, so its bottom is at -0.4, where the Feet node
        // is placed, and its top is at 0.4.
        AddBox(go, Vector3.zero, new Vector3(0.5f, 0.8f, 0.5f));
        go.AddComponent<Rigidbody>();
        go.AddComponent<Gravitator>();
        go.AddComponent<RiftCrosser>();

        Animation animation = go.AddComponent<Animation>();
        // Each empty clip is stored under its own name so it can be played by that name.
        foreach (string clip in new[] { "player_idle", "player_walking", "player_smooth_walking" })
        {
            animation.AddClip(new AnimationClip { name = clip }, clip);
        }

        Player player = go.AddComponent<Player>();
        player.SpawnDuration = 1.0f;
        player.DespawnDuration = 1.0f;
        player.MaxGroundSlope = 45.0f;
        player.GroundAlignmentRate = 10.0f;
        player.CarryVelocityFactor = 1.0f;
        player.MaxLookPitch = 80.0f;
        player.MinLookPitch = -80.0f;
        player.MaxGroundSpeed = 4.0f;
        player.MaxAirSpeed = 4.0f;
        player.StoppingSpeed = 0.1f;
        player.GroundAcceleration = 30.0f;
        player.DrunkGroundAcceleration = 10.0f;
        player.GroundDeceleration = 30.0f;
        player.DrunkGroundDeceleration = 5.0f;
        player.AirAcceleration = 10.0f;
        player.JumpVerticalSpeed = 5.0f;
        player.JumpLateralSpeedScale = 1.0f;
        player.AutoJumpWalkTimeThreshold = 0.2f;
        player.AutoJumpStopStrength = 5.0f;
        player.GroundlessJumpGracePeriod = 0.2f;
        player.MaxTerminalFocusToAngle = 30.0f;
        player.MaxTerminalFocusFromAngle = 45.0f;
        player.MaxTerminalFocusDistance = 3.0f;
        player.MaxNearTerminalFocusFromAngle = 80.0f;
        player.MaxNearTerminalFocusDistance = 1.5f;
        player.GoalCorrectionStrength = 5.0f;
        player.BoostCorrectionStrength = 20.0f;
        player.DespawnAttractorStrength = 5.0f;

        // The chain Hip, Neck, Head, Eyes puts the eyes 0.3 above the body's centre, 0.1 below the
        // top of the collider.
        player.Hip = Node("Hip", go.transform, Vector3.zero).transform;
        player.Neck = Node("Neck", player.Hip, Vector3.zero).transform;
        player.Head = Node("Head", player.Neck, Vector3.zero).transform;
        player.Eyes = Node("Eyes", player.Head, new Vector3(0, 0.3f, 0)).transform;
        player.Feet = Node("Feet", go.transform, new Vector3(0, -0.4f, 0)).transform;
        player.Feet.gameObject.AddComponent<AudioSource>().clip = BlankClip("footstep");
        player.SpawnSound = BlankClip("spawn");
        player.DeathSound = BlankClip("death");
        player.ThudSound = BlankClip("thud");
        player.SpawnHeightCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        return go;
    }

    static GameObject BuildHud()
    {
        // No parent, so the HUD is its own root canvas of 1280 by 720.
        GameObject go = UINode("hud", null, 1280, 720);
        go.AddComponent<Canvas>();
        go.AddComponent<CanvasGroup>();
        HUD hud = go.AddComponent<HUD>();
        hud.GoalMarkerDelay = 1.0f;
        hud.GoalMarkerDuration = 3.0f;
        hud.CrosshairSpinSpeed = 360.0f;
        hud.PositiveCrosshairSprite = BlankSprite("crosshair_positive");
        hud.NegativeCrosshairSprite = BlankSprite("crosshair_negative");
        hud.PositiveVignetteColor = new Color(1, 1, 1, 0.5f);
        hud.NegativeVignetteColor = new Color(0, 0, 0, 0.5f);
        hud.Crosshair = UINode("Crosshair", go.transform, 32, 32).AddComponent<Image>();
        hud.GoalMarker = UINode("GoalMarker", go.transform, 32, 32).AddComponent<Image>();
        // The goal marker starts at zero scale and inactive.
        hud.GoalMarker.transform.localScale = Vector3.zero;
        hud.GoalMarker.gameObject.SetActive(false);
        hud.Instructions = UINode("Instructions", go.transform, 400, 50).AddComponent<Image>();
        hud.Instructions.transform.localScale = Vector3.zero;
        // Driver.Describe prints this child Text as the hint, and only while the Instructions
        // object is active.
        AddText(hud.Instructions.transform, "text");
        hud.Instructions.gameObject.SetActive(false);
        hud.Vignette = UINode("Vignette", go.transform, 1280, 720).AddComponent<Image>();
        hud.ActionsWidget = UINode("ActionsWidget", go.transform, 200, 50);
        // Driver.Describe prints ActionsText while ActionsWidget is active.
        hud.ActionsText = AddText(hud.ActionsWidget.transform, "ActionsText");
        return go;
    }

    #endregion

    #region Game, splash and menu

    static void BuildGame()
    {
        var game = new GameObject("game");
        game.AddComponent<Game>();
        // Driver.Describe looks this child up by the name "loading_screen", so renaming it breaks
        // that lookup; it starts inactive.
        GameObject loadingScreen = UINode("loading_screen", game.transform, 1280, 720);
        Hero hero = loadingScreen.AddComponent<Hero>();
        hero.Body = UINode("hero", loadingScreen.transform, 64, 64).AddComponent<Image>();
        hero.WalkSprites = new[] { BlankSprite("walk_0"), BlankSprite("walk_1"), BlankSprite("walk_2"), BlankSprite("walk_3") };
        loadingScreen.SetActive(false);

        var mainCamera = new GameObject("main_camera");
        // The MainCamera tag makes this the Camera.main that BackgroundObject follows and
        // Driver.Describe reads Soften from.
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        ColorManager colorManager = mainCamera.AddComponent<ColorManager>();
        colorManager.ColorSchemes = new[]
        {
            new ColorScheme { PositiveColor = new Color(1, 1, 1), NegativeColor = new Color(0, 0, 0) },
            new ColorScheme { PositiveColor = new Color(1, 0.9f, 0.6f), NegativeColor = new Color(0.1f, 0.2f, 0.4f) }
        };
        colorManager.enabled = false;
        mainCamera.AddComponent<ColorRamp>().Shader = Shader.Find("Hidden/ColorRamp");
        Soften soften = mainCamera.AddComponent<Soften>();
        soften.Shader = Shader.Find("Hidden/Soften");
        soften.VignetteTexture = new Texture2D(1, 1) { name = "vignette" };
        soften.ClearTexture = new Texture2D(1, 1) { name = "clear" };
        LevelCamera levelCamera = mainCamera.AddComponent<LevelCamera>();
        // A culling mask of 1 is bit 0 alone, so the camera's neutral view draws only layer 0.
        levelCamera.NeutralCullingMask = 1;
        levelCamera.PositiveBackgroundColor = new Color(0.9f, 0.9f, 0.9f);
        levelCamera.NegativeBackgroundColor = new Color(0.1f, 0.1f, 0.1f);
        levelCamera.enabled = false;
        mainCamera.AddComponent<DimensionalAmbience>();
        // The interface camera is a child of the main camera, sits on the UI layer and draws only
        // that layer, mask 32.
        Node("ui_camera", mainCamera.transform, Vector3.zero, UILayer).AddComponent<Camera>().cullingMask = 1 << UILayer;

        // Another root canvas, with the same 1280 by 720 size as the HUD.
        GameObject wiperGo = UINode("wiper", null, 1280, 720);
        wiperGo.AddComponent<Canvas>();
        Wiper wiper = wiperGo.AddComponent<Wiper>();
        wiper.WipeDuration = 0.5f;
        wiper.TileTransparencyFalloff = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.8f, 1));
        wiper.TileBordersGrid = UINode("borders", wiperGo.transform, 1280, 720).AddComponent<GridLayoutGroup>();
        // At 80 pixels a cell, 16 columns by 9 rows fit the 1280 by 720 rect; the fill grid at 474
        // uses the same cells.
        wiper.TileBordersGrid.cellSize = new Vector2(80, 80);
        wiper.TileFillsGrid = UINode("fills", wiperGo.transform, 1280, 720).AddComponent<GridLayoutGroup>();
        wiper.TileFillsGrid.cellSize = new Vector2(80, 80);
        // These lookups run while the scene is built, which works because Register registered the
        // prefabs first.
        wiper.TileBorderPrefab = Host.Prefab("tile_border");
        wiper.TileFillPrefab = Host.Prefab("tile_fill");

        var music = new GameObject("music");
        music.AddComponent<AudioSource>().clip = BlankClip("music");
        music.AddComponent<MusicManager>();
    }

    static void BuildMenu()
    {
        GameObject menuGo = UINode("menu", null, 1280, 720);
        menuGo.AddComponent<Animator>();
        // The scaler works from a 1920 by 1080 reference while the root rect is 1280 by 720.
        menuGo.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        Canvas canvas = menuGo.AddComponent<Canvas>();
        canvas.worldCamera = Node("menu_camera", menuGo.transform, Vector3.zero).AddComponent<Camera>();
        menuGo.AddComponent<AudioSource>().clip = BlankClip("select");
        // The only EventSystem built here; Driver.Click refuses to click while EventSystem.current
        // is null.
        menuGo.AddComponent<EventSystem>();
        GameMenu menu = menuGo.AddComponent<GameMenu>();
        menu.MenuSoftenIntensity = 1.0f;

        menu.Background = UINode("Background", menuGo.transform, 1280, 720);
        menu.Background.AddComponent<CanvasGroup>();
        menu.ButtonsPanel = UINode("ButtonsPanel", menuGo.transform, 400, 0);
        menu.ButtonsPanel.AddComponent<VerticalLayoutGroup>().spacing = 10;
        menu.ContentPanel = UINode("ContentPanel", menuGo.transform, 1280, 720);
        Transform pages = UINode("pages", menu.ContentPanel.transform).transform;

        Transform home = AddPage(pages, "home");
        Button playButton = AddButton(home, "play_button", () => GameMenu.Instance.ChangePage("play"));
        playButton.gameObject.AddComponent<InterfaceSound>().Clip = BlankClip("play");
        // A second listener on the same button, so each click both changes the page and plays the
        // sound; the page change was added first.
        playButton.onClick.AddListener(playButton.GetComponent<InterfaceSound>().PlayInterfaceSound);
        AddButton(home, "website_button", () => GameMenu.Instance.GoToWebsite());
        // Confirming the dialog calls Application.Quit; the cancel action is null.
        AddButton(home, "exit_button", () => GameMenu.Instance.ShowYesNoDialog("exit", Application.Quit, null));
        SetInitialSelection(home);

        Transform play = AddPage(pages, "play");
        // Starts the highest level the profile marks as playable.
        AddButton(play, "level_button", () => Game.Instance.GoToLevel(Game.Instance.PlayerProfile.HighestPlayableLevelIndex));
        AddButton(play, "back_button", () => GameMenu.Instance.ChangePage("root"));
        SetInitialSelection(play);

        Transform pause = AddPage(pages, "pause");
        AddButton(pause, "resume_button", () => Level.Instance.Unpause());
        // The pause and summary pages both hold "retry_button" and "quit_button".
        // FindObjectsOfType returns only active objects, and the pages start inactive, so
        // Driver.Click reaches only the buttons on the page being shown.
        AddButton(pause, "retry_button", () => Level.Instance.Retry());
        AddButton(pause, "quit_button", () => Level.Instance.Quit(false));
        SetInitialSelection(pause);

        Transform summary = AddPage(pages, "summary");
        AddButton(summary, "next_button", () => Level.Instance.GoToNextLevel());
        AddButton(summary, "retry_button", () => Level.Instance.Retry());
        AddButton(summary, "quit_button", () => Level.Instance.Quit(true));
        SetInitialSelection(summary);

        menu.Dialog = UINode("Dialog", menuGo.transform, 1280, 720);
        menu.Dialog.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        Transform box = UINode("box", menu.Dialog.transform, 600, 200).transform;
        // Driver.Describe reads the dialog text through the path "box/message", so the box and
        // message names must stay as they are.
        AddText(box, "message", 600, 100);
        AddText(box, "countdown", 600, 40);
        // The single OK button and the yes and no pair sit in separate groups under the same box.
        Transform okButtons = UINode("ok_buttons", box).transform;
        AddButton(okButtons, "ok_button", () => GameMenu.Instance.ConfirmDialog());
        Transform yesNoButtons = UINode("yes_no_buttons", box).transform;
        AddButton(yesNoButtons, "yes_button", () => GameMenu.Instance.ConfirmDialog());
        AddButton(yesNoButtons, "no_button", () => GameMenu.Instance.CancelDialog());
        // The dialog, like the cursor at 543, is built inactive.
        menu.Dialog.SetActive(false);

        menu.Vignette = UINode("Vignette", menuGo.transform, 1280, 720).AddComponent<Image>();
        menu.Vignette.gameObject.AddComponent<CanvasGroup>();
        menu.CursorTransform = (RectTransform)UINode("CursorTransform", menuGo.transform, 32, 32).transform;
        menu.CursorTransform.gameObject.AddComponent<Image>();
        menu.CursorTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// A page with its title, an empty "buttons" child and a selection saver; inactive until shown.
    /// </summary>
    static Transform AddPage(Transform pages, string pageId)
    {
        // Each page is named by its id, and that is the only thing that tells the pages apart.
        GameObject page = UINode(pageId, pages, 1280, 720);
        page.AddComponent<SelectionSaver>();
        AddText(page.transform, "title").gameObject.AddComponent<LocalizedText>();
        page.SetActive(false);
        // The method returns the "buttons" child, not the page, so callers add buttons to it;
        // SetInitialSelection climbs back to the page through parent.
        return UINode("buttons", page.transform).transform;
    }

    static void SetInitialSelection(Transform buttons)
    {
        // Takes the first button added, so it must run after at least one AddButton; GetChild(0)
        // throws on an empty "buttons" node.
        buttons.parent.GetComponent<SelectionSaver>().InitialSelection = buttons.GetChild(0).gameObject;
    }

    #endregion

    #region Levels

    /// <summary>
    /// One builder for every level: a row of tiles running forward from the spawn to the goal. The
    /// second level adds a terminal network, the third a gate, the fourth a booster.
    /// </summary>
    static void BuildLevel(string levelName)
    {
        // A4 is 10 tiles long, A2 and A3 are 9, and every other level is 7.
        int length = levelName == "A4" ? 10 : levelName == "A2" || levelName == "A3" ? 9 : 7;

        var levelGo = new GameObject("level");
        Level level = levelGo.AddComponent<Level>();
        // The box is centred halfway along the course and reaches 10 units past each end. For
        // length 7 the centre is z 3.5, the box runs from z -10 to 17, and it covers -10 to 10 in
        // x and y.
        level.DeathBoxBounds = new Bounds(new Vector3(0, 0, length / 2.0f), new Vector3(20, 20, length + 20));
        level.HudPrefab = Host.Prefab("hud");
        level.BackgroundPrefab = Host.Prefab("background");
        level.BackgroundOffset = new Vector3(0, -20, 40);
        level.BackgroundFarnessOverride = 0.5f;

        GameObject spawn = Node("spawn", null, Vector3.zero, PositiveLayer);
        spawn.AddComponent<LevelSpawn>().PlayerPrefab = Host.Prefab("player");
        // The spawn point is 2 above the first tile's top face at the origin.
        spawn.GetComponent<LevelSpawn>().SpawnPoint = Node("spawn_point", spawn.transform, new Vector3(0, 2, 0), PositiveLayer).transform;

        // The goal sits over the last tile, at z = length - 1. In A1 it is raised by 0.5 to match
        // that level's raised tiles from z 4 on.
        GameObject goal = Node("goal", null, new Vector3(0, levelName == "A1" ? 0.5f : 0, length - 1));
        goal.AddComponent<LevelGoal>().MarkerHeight = 1.0f;

        var ambience = new GameObject("ambience");
        ambience.AddComponent<AudioSource>().clip = BlankClip("ambience");
        ambience.AddComponent<WipedAudioSource>();

        GameObject rulerGo = Node("ruler", null, new Vector3(2, 1, 2));
        Ruler ruler = rulerGo.AddComponent<Ruler>();
        ruler.RingRadius = 1.0f;
        ruler.RingThickness = 0.05f;
        ruler.NumTickers = 36;
        ruler.TickerWidth = 0.02f;
        ruler.MinTickerHeight = 0.05f;
        ruler.MaxTickerHeight = 0.3f;
        ruler.BumpWidth = 30.0f;
        ruler.BumpTrackingStrength = 5.0f;
        ruler.BumpAxialBias = 0.5f;
        ruler.BumpPolarityBias = 0.5f;
        ruler.BumpSpeedScaleGain = 0.01f;
        RulerRing ring = Node("ring", rulerGo.transform, Vector3.zero).AddComponent<RulerRing>();
        ring.Ruler = ruler;
        ring.PositiveImage = Node("positive_image", ring.transform, Vector3.zero, PositiveLayer).AddComponent<MeshFilter>();
        ring.NegativeImage = Node("negative_image", ring.transform, Vector3.zero, NegativeLayer).AddComponent<MeshFilter>();

        // One tile per unit of z, from 0 to length - 1, with gaps skipped. A4 leaves out z 4 to 6
        // and A2 leaves out z 3 to 7.
        for (int z = 0; z < length; z++)
        {
            if ((levelName == "A4" && z >= 4 && z <= 6) || (levelName == "A2" && z >= 3 && z <= 7))
            {
                continue;
            }

            int layer = levelName == "A3" && z > 3 ? NegativeLayer : PositiveLayer;
            // In A4 the booster at z 3 faces +z. With TargetDistance 4, Booster's arc returns to
            // its start height at z 7, the first tile after the gap, where the booster's 0.45 lift
            // over its face matches that tile's face plus 0.45.
            AddTile(new Vector3(0, levelName == "A1" && z >= 4 ? 0.5f : 0, z), layer, levelName == "A4" && z == 3);

            if (levelName == "A3" && z == 3)
            {
                AddTile(new Vector3(0, 0, z), NegativeLayer, false);
            }
        }

        if (levelName == "A1")
        {
            levelGo.AddComponent<TutorialInstructions>();
        }
        else if (levelName == "A2")
        {
            BuildTerminalNetwork();
        }
        else if (levelName == "A3")
        {
            BuildGate(new Vector3(0, 0.4f, 3));
        }
    }

    /// <summary>
    /// A tile whose transform sits on its top face. A booster tile's transform sits at the height of
    /// the player's body above its face, where the throw starts.
    /// </summary>
    static void AddTile(Vector3 top, int layer, bool isBooster)
    {
        // The collider is shifted down by the lift so its top stays on the tile's face. For a
        // booster the box centre is at -0.55 with half-height 0.1, so its top is at -0.45, which
        // is the face. For a plain tile the box spans -0.2 to 0.
        float lift = isBooster ? 0.45f : 0;
        GameObject tileGo = Node(isBooster ? "booster" : "tile", null, top + new Vector3(0, lift, 0), layer);
        AddBox(tileGo, new Vector3(0, -0.1f - lift, 0), new Vector3(1, 0.2f, 1));
        Tile tile = tileGo.AddComponent<Tile>();

        if (isBooster)
        {
            tile.Shape = TileShape.Booster;
            tileGo.AddComponent<Booster>().TargetDistance = 4.0f;
        }
    }

    static Wire AddWire(WireShape shape, Vector3 position, Vector3 eulerAngles, params Vector3[] connections)
    {
        // The object is named from the shape, so WireShape.Split gives "split_wire".
        GameObject go = Node(shape.ToString().ToLowerInvariant() + "_wire", null, position, PositiveLayer);
        go.transform.rotation = Quaternion.Euler(eulerAngles);
        Wire wire = go.AddComponent<Wire>();
        wire.Shape = shape;
        wire.Connections = connections;
        return wire;
    }

    /// <summary>
    /// A terminal beside the course, facing the spawn, whose End wire runs through a Line, a Turn, a
    /// Slope and a Split to two End wires; the right one powers a flipper at the axle of a bridge. The
    /// bridge's deck is stowed upside down high to the side; half a turn about the axle lays it over
    /// the gap in the course, too wide to jump.
    /// </summary>
    static void BuildTerminalNetwork()
    {
        // A yaw of 180 turns the terminal's forward to -z, towards the spawn at the origin.
        GameObject terminalGo = Node("terminal", null, new Vector3(1, 0.65f, 2), PositiveLayer);
        terminalGo.transform.rotation = Quaternion.Euler(0, 180, 0);
        AddBox(terminalGo, Vector3.zero, new Vector3(0.6f, 0.6f, 0.2f));
        terminalGo.AddComponent<TerminalInstructions>().Terminal = terminalGo.AddComponent<Terminal>();

        // The wire positions chain along the path: from (1,0.65,2) up to z 5, across to x 3, up to
        // y 2.65, and then split to x 1 and x 5.
        AddWire(WireShape.End, new Vector3(1, 0.65f, 2), Vector3.zero, new Vector3(0, 0, 1));
        AddWire(WireShape.Line, new Vector3(1, 0.65f, 3.5f), Vector3.zero, new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0.5f));
        AddWire(WireShape.Turn, new Vector3(1, 0.65f, 5), Vector3.zero, new Vector3(0, 0, -1), new Vector3(1, 0, 0));
        AddWire(WireShape.Slope, new Vector3(3, 0.65f, 5), new Vector3(0, 90, 0), new Vector3(0, 0, -1), new Vector3(0, 1, 0));
        AddWire(WireShape.Split, new Vector3(3, 2.65f, 5), new Vector3(-90, 0, 0), new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(1, 0, 0));
        AddWire(WireShape.End, new Vector3(1, 2.65f, 5), new Vector3(0, 90, 0), new Vector3(0, 0, 1));
        AddWire(WireShape.End, new Vector3(5, 2.65f, 5), new Vector3(0, -90, 0), new Vector3(0, 0, 1));

        // The flipper, the right End wire and the bridge's axle all share the point (5,2.65,5).
        GameObject flipper = Node("flipper", null, new Vector3(5, 2.65f, 5), PositiveLayer);
        flipper.tag = "Powerable";
        flipper.AddComponent<Flipper>().FlipDuration = 1.0f;

        GameObject bridge = Node("bridge", null, new Vector3(5, 2.65f, 5), PositiveLayer);
        bridge.transform.rotation = Quaternion.Euler(0, 0, 180);
        AddBox(bridge, Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f));
        // A kinematic body is not moved by gravity or forces, only by changes to its transform.
        bridge.AddComponent<Rigidbody>().isKinematic = true;
        // Rotating 180 degrees about z turns the local offset (-5,-2.75,0) into (5,2.75,0), so the
        // stowed deck sits at world (10,5.4,5). Its 5.2 length spans z 2.4 to 7.6, past the gap
        // between the tile edges at 2.5 and 7.5.
        AddBox(Node("deck", bridge.transform, new Vector3(-5, -2.75f, 0), PositiveLayer), Vector3.zero, new Vector3(1, 0.2f, 5.2f));
    }

    /// <summary>
    /// A gate across the course, low enough to jump over: the positive rift faces the spawn, the
    /// negative one the goal.
    /// </summary>
    static void BuildGate(Vector3 position)
    {
        Gate gate = Node("gate", null, position).AddComponent<Gate>();
        // At 0.6 scale each rift's 2 by 2 box is 1.2 by 1.2 in the world. Centred at y 0.4, it
        // spans y -0.2 to 1.0.
        gate.transform.localScale = Vector3.one * 0.6f;
        // A yaw of 180 points the positive rift's forward to -z, towards the spawn; the negative
        // rift keeps +z, towards the goal.
        gate.PositiveRift = AddRift(gate.transform, "positive_rift", PositiveLayer, 180);
        gate.NegativeRift = AddRift(gate.transform, "negative_rift", NegativeLayer, 0);
    }

    static Rift AddRift(Transform gate, string name, int layer, float yaw)
    {
        GameObject go = Node(name, gate, Vector3.zero, layer);
        go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
        go.AddComponent<MeshRenderer>();
        Rift rift = go.AddComponent<Rift>();
        // The disk collider is a 0.02-thin box in the rift's local plane.
        rift.DiskCollider = AddBox(go, Vector3.zero, new Vector3(2, 2, 0.02f));
        rift.AdditionalBarriers = new Collider[0];
        return rift;
    }

    #endregion
}
