// The host's part of the Map scene, shared by the areas whose jobs start on the map (shop-map, daily wheel, egg hunt).
//   MapScene.Register()      provides the scene "Map" (MapPlayAreaController, its play area, buttons and rox trees), the
//                            prefab its play area shows (shared_eggcontroller EggsFoundBar) and the art competition
//                            the map reads from the database (none running; a test wanting one writes it after), and
//                            an empty mail feed unless the server has one (the map's buttons need the online services).
//   MapScene.Open()          after Register and GameScene.Start, to the map shown: the map loaded as the game loads it
//                            (the first play area of a player who has unlocked it, or else a LoadPlayAreaEvent), the
//                            intro video and the zoom-in played; returns the MapPlayAreaController.
//   MapScene.Button(name)    a button of the map by its object's name: "Wheel", "Settings", "Mail", "CodeCracker",
//                            "TreasureScanner", and one per MapScenesEnum ("Arcade", "ShoppingCentre", "Treehouse").
//   MapScene.TapTree(id)     a tap on a rox tree, through the event system.
//   MapScene.HiddenEgg(parent, spot)  the view of an egg hidden at a spot of the map or of an area it leads to.
// The map's scene bundles are listed in BootstrapScene.SceneBundles ("Map").
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SceneHost;

public static class MapScene
{
    /// <summary>
    /// Build makes this many trees with ids 0 to RoxTrees - 1. TapTree needs an id in that range,
    /// because Single throws when no tree has it.
    /// </summary>
    public const int RoxTrees = 3;

    public static void Register()
    {
        Engine.RegisterScene("Map", Build);
        // This write happens on every Register, so a test that wants a competition running has to
        // write its own entry after this call, or it is overwritten.
        GameHost.Server.WriteDatabase("artcompetition", "{\"info\":{\"topic\":\"Space\"}}");
        // The empty feed is served only when the server has no moshimail.json, so a feed a test
        // placed beforehand is kept. A null MailFolder counts as having no feed.
        if (GameHost.Server.MailFolder == null || !File.Exists(Path.Combine(GameHost.Server.MailFolder, "moshimail.json")))
        {
            GameScene.ServeMail();
        }
        RegisterEggsFoundBar();
    }

    /// <summary>Waits for the map being loaded (or loads it), then plays what its animator clips would: the zoom in
    /// after the intro video, the eggs found bar shown and hidden.</summary>
    public static MapPlayAreaController Open()
    {
        // A load is triggered only when none is in progress and no map exists, so calling Open
        // after the game has begun loading the map does not load it a second time.
        if (GameScene.Loading() == null && Object.FindObjectOfType<MapPlayAreaController>() == null)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Map", null));
        }
        MapPlayAreaController map = GameScene.WaitForPlayArea<MapPlayAreaController>();
        // Open finds this by the object name "Map", which Build gives the play area's object, so
        // that name must stay.
        Animator zoom = GameObject.Find("Map").GetComponent<Animator>();
        // Either trigger counts, the instant zoom as well as the animated one. The wait is capped
        // at 400 frames.
        Engine.RunUntil(() => zoom.SetTriggers.Contains("ZoomIn") || zoom.SetTriggers.Contains("ZoomInInstant"), 400);
        zoom.ResetTrigger("ZoomIn");
        // No clip plays here, so the clip's ZoomComplete event is sent by hand after the trigger
        // is cleared.
        zoom.GetComponent<AnimationEventReciever>().OnAnimationEvent("ZoomComplete");
        // The bar exists only once the play area has shown the EggsFoundBar prefab. Its events go
        // in clip order, addEgg before done.
        EggsFoundBar bar = Object.FindObjectOfType<EggsFoundBar>();
        if (bar != null)
        {
            AnimationEventReciever barEvents = bar.GetComponent<AnimationEventReciever>();
            barEvents.OnAnimationEvent("addEgg");
            barEvents.OnAnimationEvent("done");
        }
        // These ten extra frames let the events be handled before the controller is returned.
        Engine.Run(10);
        return map;
    }

    public static Button Button(string name)
    {
        // transform.Find with a plain name searches only the direct children of MapCanvas, so
        // every button Build adds to the canvas is reachable this way.
        return GameObject.Find("MapCanvas").transform.Find(name).GetComponent<Button>();
    }

    public static void TapTree(int id)
    {
        // Single throws when no tree has the id, or when more than one does.
        RoxTree tree = Object.FindObjectsOfType<RoxTree>().Single(t => t.id == id);
        // The tap goes through the main camera's screen point, so it lands only if the tree's
        // BoxCollider2D lies under that point.
        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(tree.transform.position));
    }

    private static void Build()
    {
        GameObject root = Root("MapPlayArea");
        MapPlayAreaController controller = root.AddComponent<MapPlayAreaController>();

        GameObject map = Child(root, "Map", false);
        MapPlayArea playArea = map.AddComponent<MapPlayArea>();
        Set(playArea, "_animator", map.AddComponent<Animator>());
        Set(playArea, "_animationEventReciever", map.AddComponent<AnimationEventReciever>());
        Set(playArea, "_whiteoutImage", Child(map, "Whiteout", false).AddComponent<SpriteRenderer>());
        GameObject soundEffects = Child(map, "SoundEffects", false);
        AudioSource waterfall = Child(soundEffects, "Waterfall", false).AddComponent<AudioSource>();
        waterfall.transform.position = new Vector3(4f, 0f, 0f);
        Set(soundEffects.AddComponent<MapSfxController>(), "_audioSources", new[] { waterfall });
        Set(playArea, "_mapSoundEffects", soundEffects);
        Set(playArea, "_ambience", new AudioClip { name = "map_ambience" });
        Set(controller, "_playArea", playArea);
        Set(controller, "_mapImageParent", map.transform);
        Set(controller, "_areaEggHighlight", Child(map, "EggHighlights", false).AddComponent<Animator>());
        Set(controller, "_hiddenEggViews", new HiddenEggView[0]);

        GameObject trees = Child(map, "RoxTrees", false);
        RoxTree[] roxTrees = new RoxTree[RoxTrees];
        for (int i = 0; i < RoxTrees; i++)
        {
            GameObject tree = Child(trees, "RoxTree" + i, false);
            // With a spacing of 3, trees 0, 1 and 2 sit at x = -3, 0 and 3, all at y = 1.
            tree.transform.position = new Vector3(i * 3f - 3f, 1f, 0f);
            tree.AddComponent<BoxCollider2D>();
            // Trees are stored by index, so index equals id in the array the RoxTreeController
            // gets.
            roxTrees[i] = tree.AddComponent<RoxTree>();
            roxTrees[i].id = i;
            Set(roxTrees[i], "_animator", tree.AddComponent<Animator>());
            Set(roxTrees[i], "_roxtreeSFX", new AudioClip { name = "roxtree" });
        }
        Set(trees.AddComponent<RoxTreeController>(), "_roxTrees", roxTrees);

        // Button() finds the canvas by the name "MapCanvas".
        GameObject canvas = Child(root, "MapCanvas");
        Set(controller, "_mapCanvas", canvas.AddComponent<Canvas>());
        Set(controller, "_mailCanvas", Child(root, "MailCanvas").AddComponent<Canvas>());
        Set(controller, "_codeCrackerButton", MapButton<MapButton>(canvas, "CodeCracker"));
        Set(controller, "_treasureScannerButton", MapButton<MapButton>(canvas, "TreasureScanner"));
        Set(controller, "_settingsButton", MapButton<MapButton>(canvas, "Settings"));
        Set(controller, "_wheelButton", MapButton<MapButton>(canvas, "Wheel"));
        Set(controller, "_mailButton", MapButton<MapButton>(canvas, "Mail"));
        // There is one button per MapScenesEnum value, named by its ToString, so Button("Arcade")
        // finds that value's button. A value added to the enum gets a button with no change here.
        Set(controller, "_sceneMapButtons", System.Enum.GetValues(typeof(MapScenesEnum)).Cast<MapScenesEnum>().Select(scene =>
        {
            MapSceneButton button = MapButton<MapSceneButton>(canvas, scene.ToString());
            Set(button, "_sceneEnum", scene);
            return (MapButton)button;
        }).ToArray());
        Set(controller, "_tutoMapButtons", new MapButton[0]);
        // This finds the "Settings" button made a few lines up, so it has to come after that call.
        // The play area and the controller share the same button object.
        Set(playArea, "_settingsButton", canvas.transform.Find("Settings").gameObject);

        MapHomeButton home = Add<MapHomeButton>(canvas, "Home");
        Set(home, "_homeOverlay", home.gameObject.AddComponent<Image>());
        Set(home, "_homeSprites", new[] { "home_red", "home_blue", "home_green", "home_yellow" });
        Set(playArea, "_mapHomeButton", home);
        Set(playArea, "_eggHatchTimer", GameScene.EggTimer(canvas));

        GameObject mail = Child(canvas, "MailNotification");
        mail.AddComponent<Button>();
        GameObject counter = Child(mail, "Counter");
        MapMailButton mailNotification = mail.AddComponent<MapMailButton>();
        Set(mailNotification, "_iconImage", mail.AddComponent<Image>());
        Set(mailNotification, "_offfLineIcon", Child(mail, "OffLine"));
        mailNotification.mailCounterGroup = counter;
        mailNotification.mailCounterLabel = Add<Text>(counter, "Count");
        Set(controller, "_mailNotificationButton", mailNotification);
        GoogenCompetitionMapIcon competition = Add<GoogenCompetitionMapIcon>(canvas, "Competition");
        Set(competition, "_competitionIcon", Child(competition.gameObject, "Icon"));
        Set(controller, "_googenCompetitionMapIcon", competition);
        ExitConfirmView exit = Add<ExitConfirmView>(canvas, "ExitConfirm");
        Set(exit, "_yesButton", Add<Button>(exit.gameObject, "Yes"));
        Set(exit, "_noButton", Add<Button>(exit.gameObject, "No"));
        // The exit confirmation starts hidden.
        exit.gameObject.SetActive(false);
        Set(controller, "_exitview", exit);
        // The root is activated only after every reference above is set.
        Activate(root);
    }

    /// <summary>
    /// Every map button gets its own Button and Image, an "OffLine" child, and grey as its offline
    /// colour.
    /// </summary>
    private static T MapButton<T>(GameObject canvas, string name) where T : MapButton
    {
        GameObject go = Child(canvas, name);
        T button = go.AddComponent<T>();
        Set(button, "_button", go.AddComponent<Button>());
        Set(button, "_mainImage", go.AddComponent<Image>());
        Set(button, "_offLineIcon", Child(go, "OffLine"));
        Set(button, "_offLineColor", Color.grey);
        return button;
    }

    public static HiddenEggView HiddenEgg(GameObject parent, HiddenEggSpot spot)
    {
        // The view's object is named after the spot's ToString.
        GameObject go = Child(parent, spot.ToString(), false);
        HiddenEggView view = go.AddComponent<HiddenEggView>();
        Set(view, "_eggSpot", spot);
        Set(view, "_animator", go.AddComponent<Animator>());
        GameObject container = Child(go, "EggContainer", false);
        container.AddComponent<BoxCollider2D>();
        Set(view, "_eggContainer", container);
        GameObject shadow = Child(go, "Shadow", false);
        // The shadow starts hidden.
        shadow.SetActive(false);
        Set(view, "_shadow", shadow);
        return view;
    }

    /// <summary>The shared_eggcontroller EggsFoundBar prefab: the day's four hidden eggs, each with its animator.</summary>
    public static void RegisterEggsFoundBar()
    {
        Prefab("shared_eggcontroller", "EggsFoundBar", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            EggsFoundBar bar = prefab.AddComponent<EggsFoundBar>();
            Set(bar, "_barAnimator", prefab.AddComponent<Animator>());
            Set(bar, "_barEventReciever", prefab.AddComponent<AnimationEventReciever>());
            // These are four images, Egg0 to Egg3. The animator array below is built from them in
            // the same order, so index i pairs an image with its animator.
            Image[] eggs = Enumerable.Range(0, 4).Select(i => Add<Image>(prefab, "Egg" + i)).ToArray();
            Set(bar, "_eggImages", eggs);
            // Each egg gets an AnimationEventReciever beside its Animator. ToArray runs the Select
            // once, so each egg gets one of each.
            Set(bar, "_eggAnimator", eggs.Select(e => { e.gameObject.AddComponent<AnimationEventReciever>(); return e.gameObject.AddComponent<Animator>(); }).ToArray());
            Set(bar, "_darkClickBlocker", Add<Image>(prefab, "ClickBlocker"));
        });
    }
}
