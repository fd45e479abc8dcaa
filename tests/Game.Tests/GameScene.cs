// The host's part of the Game scene, shared by every area's tests.
//   GameScene.Start(beforeGame)    from GameHost.FreshStart() to the started Game scene: the bootstrap behind the
//                                  licence, beforeGame (if any: the save or settings a test starts from), then the
//                                  bootstrap's last step, which loads "Game"; GameController builds its GameModel,
//                                  PlayAreaController loads the permanent bundles, InitGameController registers the
//                                  listeners, and the game asks for its first play area. Returns the GameController.
//   GameScene.LoadPlayArea<T>(name, params)  a play area or minigame loaded as the game loads one (LoadPlayAreaEvent);
//                                  returns its AbstractPlayAreaInterface once set up and started (WaitForPlayArea<T>).
//   GameScene.Loading()            the scene PlayAreaController is loading, null when idle.
//   GameScene.AnswerParentalGate() a grown-up taps the numbers the parental gate on screen asks (or a wrong one).
//   GameScene.ReturningPlayer      as beforeGame: a player past the intro (an adopted moshling, Flumpy the favourite),
//                                  whose first play area is the Sanctuary (GameScene.WaitForPlayArea).
// Register() (called by Start) provides the scenes "Game", "EmptyScene" and "Sanctuary" and the app-wide prefabs
// (shared_base MinigameSettings and ParentalGuidancePopUp, shared_gdpr's, shared_monstarrating's, shared_map Settings).
// A play area's scene is registered by its own area's tests (Engine.RegisterScene) and its bundles listed in
// BootstrapScene.SceneBundles. Game scene roots are DontDestroyOnLoad, as the scene keeps them while areas load.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tutorials;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneHost;

public static class GameScene
{
    /// <summary>
    /// The moshling id that ReturningPlayer unlocks and makes the favourite.
    /// </summary>
    public const int FavouriteMoshling = 1;

    public static void Register()
    {
        Engine.RegisterScene("Game", Build);
        Engine.RegisterScene("EmptyScene", () => { });
        Engine.RegisterScene("Sanctuary", BuildSanctuary);
        RegisterAppWidePrefabs();
        // These write into the server's bundle folder, so GameHost.FreshStart must have created
        // the server first.
        ServeMoshlingBundles();
        ServeItemBundles();
    }

    public static GameController Start(System.Action beforeGame = null)
    {
        Register();
        GameHost.BootstrapBehindTheLicence();
        // beforeGame runs after the components behind the licence but before the bootstrap's last
        // step loads "Game", so the save or settings it writes are in place when the game reads
        // them.
        if (beforeGame != null) beforeGame();
        BootstrapController bootstrap = Object.FindObjectOfType<BootstrapController>();
        // The bootstrap's private completion handler is invoked directly; if it is renamed,
        // GetMethod returns null and this line throws.
        typeof(BootstrapController).GetMethod("HandleBootstrapComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bootstrap, null);
        Engine.RunUntil(() => Object.FindObjectOfType<GameController>() != null, 400);
        GameController game = Object.FindObjectOfType<GameController>();
        // Waits for the model to exist and for the first play area load to have begun, so the
        // caller can then wait for that area.
        Engine.RunUntil(() => game.GameModel != null && Loading() != null, 1200);
        return game;
    }

    /// <summary>The scene the PlayAreaController is loading, or null once the area is set up.</summary>
    public static string Loading()
    {
        PlayAreaController playAreas = Object.FindObjectOfType<PlayAreaController>();
        FieldInfo loading = typeof(PlayAreaController).GetField("_isCurrentlyLoading", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo scene = typeof(PlayAreaController).GetField("_sceneToLoad", BindingFlags.Instance | BindingFlags.NonPublic);
        // Null both when no PlayAreaController exists and when it is not loading.
        return playAreas != null && (bool)loading.GetValue(playAreas) ? (string)scene.GetValue(playAreas) : null;
    }

    public static T LoadPlayArea<T>(string sceneName, params object[] sceneParams) where T : AbstractPlayAreaInterface
    {
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(sceneName, sceneParams));
        return WaitForPlayArea<T>();
    }

    public static T WaitForPlayArea<T>() where T : AbstractPlayAreaInterface
    {
        // Waits for loading to end, then runs ten more before looking the area up; if no area of
        // type T exists, this returns null.
        Engine.RunUntil(() => Loading() == null, 1200);
        Engine.Run(10);
        return Object.FindObjectOfType<T>();
    }

    /// <summary>A grown-up answers the parental gate on screen: the numbers its question names, tapped in order (or,
    /// with a wrong answer, the first number they don't name).</summary>
    public static void AnswerParentalGate(bool rightly = true)
    {
        ParentalGateView gate = Object.FindObjectOfType<ParentalGateView>();
        string question = gate.transform.Find("Question").GetComponent<Text>().text;
        List<int> asked = new List<int>();
        string template = LocalizationManager.GetText("ui_parental_gate_question");
        // The question is read from where the template's "{0}" sits, so the text before it must be
        // as long as the template's. Words split on ", " are matched against ui_number_0 to
        // ui_number_9. With a template "Tap {0}" and the question "Tap three, one, four",
        // Substring(4) gives "three, one, four" and asked becomes 3, 1, 4.
        foreach (string word in question.Substring(template.IndexOf("{0}")).Split(", "))
            for (int n = 0; n < 10; n++) if (LocalizationManager.GetText("ui_number_" + n) == word) asked.Add(n);
        // A wrong answer bumps only the first number, wrapping 9 to 0, and keeps the next two. If
        // fewer than three numbers were asked, this throws ArgumentOutOfRangeException.
        if (!rightly) asked = new List<int> { (asked[0] + 1) % 10, asked[1], asked[2] };
        // Taps go to the buttons Number0 to Number9 that the ParentalGuidancePopUp prefab
        // registers.
        foreach (int n in asked) gate.transform.Find("Number" + n).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>The bundle server holds a bundle for every moshling of the moshlings config, the returning player's
    /// adopted moshling (model 1, first colour), and the thumbnails bundle (a picture for every moshling and for each
    /// custom model's first colour).</summary>
    private static void ServeMoshlingBundles()
    {
        SimpleJSON.JSONNode config = SimpleJSON.JSON.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "shared_configs", "moshlings.json")));
        List<string> moshlings = new List<string>();
        foreach (SimpleJSON.JSONNode set in config["moshlingSets"].AsArray)
            foreach (SimpleJSON.JSONNode moshling in set["moshlings"].AsArray) moshlings.Add(MoshlingLoader.FormatFileName(moshling["name"]));
        foreach (string moshling in moshlings) ServeMoshlingBundle(moshling);
        // The returning player's adopted moshling, custom model 1 in its first colour, gets its
        // own bundle.
        ServeMoshlingBundle("custom1-1");
        string thumbnails = ServeBundle("thumbnails");
        // The custom names are added only after the bundles are served, so models 1 to 30 get
        // thumbnails while only custom1-1 gets a bundle.
        for (int model = 1; model <= 30; model++) moshlings.Add("custom" + model + "-1");
        // Zero-byte files named after the moshling, e.g. "custom7-1_thumbnail.png".
        foreach (string moshling in moshlings) File.WriteAllBytes(Path.Combine(thumbnails, moshling + "_thumbnail.png"), new byte[0]);
    }

    /// <summary>The bundle server holds a bundle for every kind of item ("items-food"…), among them the ones the game
    /// keeps (BootstrapScene.ItemsBundles), each with a picture named after the sprite of every item of its kind in the
    /// items config ("items-decoration_door" holds the decorations').</summary>
    public static void ServeItemBundles()
    {
        SimpleJSON.JSONNode config = SimpleJSON.JSON.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "shared_configs", "items.json")));
        foreach (string type in System.Enum.GetNames(typeof(ItemType)))
        {
            string kind = type.ToLower();
            string folder = ServeBundle("items-" + kind);
            // Every ItemType whose lower-case name starts with "decoration_" reads the one
            // "decorations" array, so each of those bundles holds every decoration's picture.
            // Items without a "sprite" get no file.
            foreach (SimpleJSON.JSONNode item in config[kind.StartsWith("decoration_") ? "decorations" : kind].AsArray)
                if (item["sprite"] != null) File.WriteAllBytes(Path.Combine(folder, item["sprite"] + ".png"), new byte[0]);
        }
    }

    /// <summary>A bundle on the bundle server: its folder, whose files it holds beside the art the host registers under it.</summary>
    public static string ServeBundle(string bundle)
    {
        // CreateDirectory returns an existing folder, so serving a bundle again keeps its files
        // and only rewrites manifest.json.
        string folder = Directory.CreateDirectory(Path.Combine(GameHost.Server.BundleFolder, bundle)).FullName;
        File.WriteAllText(Path.Combine(folder, "manifest.json"), "{}");
        return folder;
    }

    /// <summary>A moshling's bundle on the bundle server, holding its animation prefab.</summary>
    public static void ServeMoshlingBundle(string bundle)
    {
        ServeBundle(bundle);
        // The prefab is named after the bundle plus "_baked", e.g. "custom1-1_baked".
        Prefab(bundle, bundle + "_baked", prefab => prefab.AddComponent<GAF.Core.GAFBakedMovieClip>());
    }

    public static void ReturningPlayer()
    {
        ReturningPlayer("ADOPTED");
    }

    /// <summary>As ReturningPlayer, the adopted moshling under that code, the other moshlings in the collection too.</summary>
    public static void ReturningPlayer(string adoptedCode, params int[] others)
    {
        GameModel model = new GameModel();
        MoshlingLibrary moshlings = model.MoshlingLibrary;
        int adopted = moshlings.AddCustomMoshling("Bubbles", 1, 2, 1, 0, 1, 2, adoptedCode);
        moshlings.UnlockNewMoshling(adopted, model, false);
        moshlings.UnlockNewMoshling(FavouriteMoshling, model, false);
        foreach (int id in others) moshlings.UnlockNewMoshling(id, model, false);
        moshlings.ChangeFavouriteMoshling(moshlings.GetMoshlingInfo(FavouriteMoshling));
        // Restart drops the save values held in memory and LoadAllData reads them back, as a
        // restarted app would, before the game starts.
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
    }

    /// <summary>The MoshiMail feed on the server (no mails unless given), in a new folder the server answers from; with
    /// it the online services are up and the game counts itself online. Returns the folder.</summary>
    public static string ServeMail(string feed = "{\"mails\": []}")
    {
        // Each call makes a new folder and points the server at it, so a later call replaces the
        // feed rather than adding to it.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(folder, "moshimail.json"), feed);
        GameHost.Server.MailFolder = folder;
        return folder;
    }

    private static void Build()
    {
        GameObject camera = Root("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The camera sits ten units back on z from the scene's origin.
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject eventSystem = Root("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        // Higher sorting orders draw on top: the tutorial canvas (30) over the constant-ratio
        // canvas (20) over the game canvas (10).
        Canvas gameCanvas = NewCanvas("Canvas", 10);
        Canvas constantRatio = NewCanvas("CanvasConstantRatio", 20);
        Canvas tutorialCanvas = NewCanvas("TutorialCanvas", 30);

        GameObject controllerRoot = Root("GameController");
        GameController game = controllerRoot.AddComponent<GameController>();
        PlayAreaController playAreas = Child(controllerRoot, "PlayAreaController", false).AddComponent<PlayAreaController>();
        GameObject loadingScreen = Engine.CreatePrefab("loadingscreen");
        BootstrapScene.BuildLoadingScreen(loadingScreen);
        MaterialsListModel fonts = ScriptableObject.CreateInstance<MaterialsListModel>();
        // The font list holds a single material with no shader, named "Font Material".
        fonts.materials = new[] { new Material((Shader)null) { name = "Font Material" } };
        Set(playAreas, "_loadingScreenPrefab", loadingScreen.GetComponent<LoadingScreenView>());
        Set(playAreas, "_canvas", gameCanvas);
        Set(playAreas, "_canvasConstantRatio", constantRatio);
        Set(playAreas, "_fontMaterialsListModel", fonts);

        TutorialController tutorials = Child(controllerRoot, "TutorialController", false).AddComponent<TutorialController>();
        Set(tutorials, "_tutorialViewPrefab", TutorialViewPrefab());
        GameObject mailBox = Child(controllerRoot, "MailBoxController", false);
        MailBoxController mailBoxController = mailBox.AddComponent<MailBoxController>();
        Set(mailBoxController, "_giftingController", mailBox.AddComponent<GiftCollectionController>());
        Set(mailBoxController, "_friendedController", mailBox.AddComponent<FriendedController>());

        Set(game, "_playAreaController", playAreas);
        Set(game, "_tutorialController", tutorials);
        Set(game, "_mailBoxController", mailBoxController);
        Set(game, "_gameCanvas", gameCanvas);
        Set(game, "_canvasConstantRatio", constantRatio);
        Set(game, "_tutorialCanvas", tutorialCanvas);
        Set(game, "_awardView", RoxAwardView(constantRatio.gameObject));

        GameObject[] roots = { camera, eventSystem, gameCanvas.gameObject, constantRatio.gameObject, tutorialCanvas.gameObject, controllerRoot };
        // DontDestroyOnLoad keeps these roots while the play-area scenes load; they are activated
        // only after every reference is set.
        foreach (GameObject root in roots) Object.DontDestroyOnLoad(root);
        Activate(roots);
    }

    private static Canvas NewCanvas(string name, int sortingOrder)
    {
        GameObject root = Root(name, true);
        Canvas canvas = root.AddComponent<Canvas>();
        canvas.sortingOrder = sortingOrder;
        root.AddComponent<CanvasScaler>();
        root.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    private static RoxAwardView RoxAwardView(GameObject canvas)
    {
        RoxAwardView view = Add<RoxAwardView>(canvas, "RoxAward");
        // Relative to the canvas centre this is 60 units in from the top and right edges; on a
        // 1024 by 768 screen it is (452, 324).
        view.transform.localPosition = new Vector3(Screen.width / 2f - 60f, Screen.height / 2f - 60f, 0f); // the top right corner
        GameObject group = Child(view.gameObject, "Award");
        Set(view, "_awardGroup", group);
        Set(view, "_amountLabel", Add<Text>(group, "Amount"));
        Set(view, "_counterLabel", Add<Text>(view.gameObject, "Counter"));
        return view;
    }

    public static TutorialView TutorialViewPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("TutorialView");
        prefab.AddComponent<RectTransform>();
        TutorialView view = prefab.AddComponent<TutorialView>();
        GameObject vignette = Child(prefab, "Vignette");
        TutorialVignetteView vignetteView = vignette.AddComponent<TutorialVignetteView>();
        // The four vignette edges are RawImages named after their fields.
        foreach (string side in new[] { "_top", "_bottom", "_left", "_right" }) Set(vignetteView, side, Add<RawImage>(vignette, side));
        Set(vignetteView, "_highlight", Add<Image>(vignette, "Highlight"));
        Set(view, "_vignetteView", vignetteView);
        Set(view, "_imageGroup", Child(prefab, "ImageGroup").GetComponent<RectTransform>());
        Set(view, "_customImageGroup", Child(prefab, "CustomImageGroup").GetComponent<RectTransform>());
        GameObject messageGroup = Child(prefab, "MessageGroup");
        Set(view, "_messageGroup", messageGroup.GetComponent<RectTransform>());
        Set(view, "_messageText", Add<LocaleText>(messageGroup, "MessageText"));
        Image customImage = Add<Image>(prefab, "CustomImage");
        // The custom image starts hidden.
        customImage.gameObject.SetActive(false);
        Set(view, "_customImage", customImage);
        return view;
    }

    /// <summary>The Sanctuary scene: the world with the pedestal and its egg, the favourite moshling, the UI buttons
    /// and the hatch animation, all under SanctuaryPlayArea (in the scene's canvas), whose controller is the scene's
    /// play area.</summary>
    private static void BuildSanctuary()
    {
        GameObject scene = Root("Sanctuary");
        GameObject root = Child(Child(scene, "Canvas", false), "SanctuaryPlayArea", false);
        SanctuaryPlayArea area = root.AddComponent<SanctuaryPlayArea>();
        SanctuaryPlayAreaController controller = root.AddComponent<SanctuaryPlayAreaController>();
        // The controller and the area hold references to each other.
        Set(controller, "_playArea", area);
        Set(area, "_sanctuaryPlayAreaController", controller);
        GameObject ui = Child(root, "UI");
        Set(area, "_zooAnimationIcon", Add<Image>(ui, "ZooIcon"));
        Set(area, "_moshlingCollectionButton", Add<AudioButton>(ui, "ZooButton"));
        Set(area, "_mapButton", Add<Button>(ui, "MapButton"));
        Set(area, "_eggHuntButton", Add<Button>(ui, "EggHuntButton"));
        Set(area, "_navigationGroup", Child(ui, "Navigation"));
        CurrencyCounter counter = Add<CurrencyCounter>(ui, "CurrencyCounter");
        Set(counter, "_currencyLabel", Add<Text>(counter.gameObject, "Rox"));
        Set(counter, "_roxCounter", counter.gameObject);
        Set(area, "_currencyCounter", counter);

        GameObject world = Child(root, "World", false);
        Set(area, "_world", world);
        Set(area, "_favoriteMoshlingContainer", Child(world, "FavouriteMoshling", false));
        Set(area, "_animator", Child(world, "Zoo", false).AddComponent<Animator>());
        Set(area, "_cameraAnimator", Child(world, "Camera", false).AddComponent<Animator>());
        GameObject pedestal = Child(world, "Pedestal", false);
        Set(area, "_pedestalAnimator", pedestal.AddComponent<Animator>());
        Set(area, "_pedestalAnimationEventReciever", pedestal.AddComponent<AnimationEventReciever>());
        GameObject egg = Child(pedestal, "Egg", false);
        Set(area, "_eggAnimator", egg.AddComponent<Animator>());
        Set(area, "_eggAnimationEventReciever", egg.AddComponent<AnimationEventReciever>());
        Set(area, "_eggTarget", egg.transform);
        Set(area, "_hatchController", HatchController<EggHatchController>(egg));
        Set(area, "_eggHatchTimer", EggTimer(ui));

        GameObject reveal = Child(ui, "HatchAnimation");
        MoshlingHatchAnimation animation = reveal.AddComponent<MoshlingHatchAnimation>();
        HatchAnimationParts(animation, reveal);
        Set(animation, "_playArea", area);
        Set(animation, "_zooAnimationEndTarget", area.GetZooTargetTransform());
        Set(animation, "_moshlingFlyToZooSfx", new AudioClip { name = "fly_to_zoo" });
        // The reveal stays inactive until a hatch plays it.
        reveal.SetActive(false);
        Set(controller, "_moshlingHatchAnimation", animation);
        Activate(scene);
    }

    /// <summary>An egg's hatch controller: the egg's collider and its mid section's, the cracks (one prefab, new unless
    /// given, for the centre and the edges) and the crack sound.</summary>
    public static T HatchController<T>(GameObject egg, GameObject crack = null) where T : EggHatchController
    {
        egg.AddComponent<PolygonCollider2D>();
        T hatch = egg.AddComponent<T>();
        Set(hatch, "_midSectionCollider", Child(egg, "MidSection", false).AddComponent<PolygonCollider2D>());
        if (crack == null)
        {
            crack = Engine.CreatePrefab("Crack");
            crack.AddComponent<SpriteRenderer>();
        }
        // One crack prefab serves both the centre and the edges.
        Set(hatch, "_centralCrackPrefabs", new[] { crack });
        Set(hatch, "_edgeCrackPrefabs", new[] { crack });
        Set(hatch, "_crackSounds", new[] { new AudioClip { name = "crack" } });
        return hatch;
    }

    /// <summary>The egg hatch timer (the Sanctuary's, the map's) under the parent: its group and time label.</summary>
    public static EggHatchTimer EggTimer(GameObject parent)
    {
        EggHatchTimer timer = Add<EggHatchTimer>(parent, "EggTimer");
        Set(timer, "_timerGroup", Child(timer.gameObject, "Group"));
        Set(timer, "_timeLabel", Add<Text>(timer.gameObject, "Time"));
        return timer;
    }

    /// <summary>Plays what the animators' clips would, frame after frame: each trigger set is reset and its clip's
    /// events (clipEvents) go to the AnimationEventReciever beside the animator.</summary>
    public static void PlayAnimations(Dictionary<string, string[]> clipEvents, int frames)
    {
        for (int frame = 0; frame < frames; frame++)
        {
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                // The triggers are copied first because ResetTrigger changes the set being walked.
                foreach (string trigger in animator.SetTriggers.ToList())
                {
                    animator.ResetTrigger(trigger);
                    AnimationEventReciever reciever = animator.GetComponent<AnimationEventReciever>();
                    string[] events;
                    // Clip events are sent only when the animator's own object has a reciever and
                    // the trigger is a key of clipEvents; every other trigger is just reset.
                    if (reciever != null && clipEvents.TryGetValue(trigger, out events))
                        foreach (string clipEvent in events) reciever.OnAnimationEvent(clipEvent);
                }
            }
            // One engine step per frame, after every animator has been handled.
            Engine.Step();
        }
    }

    /// <summary>The shared_map Settings view as the map opens it: its bundle loaded, the prefab put under the canvas
    /// (not set up).</summary>
    public static SettingsView Settings(Transform canvas)
    {
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadIndividualBundle(AssetBundleType.SCENES, "shared_map", () => loaded = true);
        // Waits for the bundle's load callback, with no run limit given.
        Engine.RunUntil(() => loaded);
        GameObject prefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_map", "Settings");
        // A copy of the prefab's view goes under the canvas; nothing on it is set up.
        return Object.Instantiate(prefab.GetComponent<SettingsView>(), canvas);
    }

    /// <summary>What every hatch animation shows: the reward (animated) with its name and description, the backgrounds
    /// and the particles.</summary>
    public static void HatchAnimationParts(HatchAnimation animation, GameObject root)
    {
        GameObject reward = Child(root, "Reward");
        reward.AddComponent<Animator>();
        reward.AddComponent<AnimationEventReciever>();
        Set(animation, "_rewardTarget", reward);
        Set(animation, "_rewardName", Add<Text>(root, "Name"));
        Set(animation, "_rewardDescription", Add<Text>(root, "Description"));
        Set(animation, "_colouredBackground", Child(root, "ColouredBackground"));
        Set(animation, "_whiteBackground", Add<Image>(root, "WhiteBackground"));
        Set(animation, "_moshlingParticles", Child(root, "Particles").AddComponent<ParticleSystem>());
    }

    /// <summary>shared_eggcontroller's MoshlingEgg: the egg view with its body, colour sprites and outline.</summary>
    public static void RegisterEggPrefab()
    {
        Prefab("shared_eggcontroller", "MoshlingEgg", prefab =>
        {
            EggView egg = prefab.AddComponent<EggView>();
            GameObject body = Child(prefab, "Body", false);
            Set(egg, "_body", body);
            Set(egg, "_bodyRenderer", body.AddComponent<SpriteRenderer>());
            // One placeholder sprite per egg colour, EggInventory.EGG_COLOURS in all.
            Sprite[] colours = new Sprite[EggInventory.EGG_COLOURS];
            for (int i = 0; i < colours.Length; i++) colours[i] = TreehouseRoomScene.Placeholder("Egg" + i);
            Set(egg, "_colourSprites", colours);
            Set(egg, "_outline", Child(prefab, "Outline", false));
        });
    }

    /// <summary>shared_eggcontroller's SpecialEggController: the hatch of a moshling redeemed or found in a hidden egg.</summary>
    public static void RegisterSpecialEggController()
    {
        Prefab("shared_eggcontroller", "SpecialEggController", prefab =>
        {
            SpecialMoshlingEggController controller = prefab.AddComponent<SpecialMoshlingEggController>();
            GameObject hatch = Child(prefab, "Hatch");
            SpecialHatchAnimation animation = hatch.AddComponent<SpecialHatchAnimation>();
            HatchAnimationParts(animation, hatch);
            GameObject zoo = Child(hatch, "ZooIcon");
            Set(animation, "_zooIcon", zoo);
            Set(animation, "_zooIconAnimator", zoo.AddComponent<Animator>());
            Set(animation, "_swirl", Child(hatch, "Swirl"));
            Set(animation, "_blimp", Child(hatch, "Blimp"));
            Set(animation, "_blimpNameLabel", Add<Text>(hatch, "BlimpName"));
            Set(animation, "_EWTWDD", Child(hatch, "EWTWDD"));
            Set(animation, "_greenBackground", Add<Image>(hatch, "GreenBackground"));
            // Fireworks1 to Fireworks5, in that order.
            Set(animation, "_fireworks", Enumerable.Range(1, 5).Select(i => Child(hatch, "Fireworks" + i)).ToList());
            Set(animation, "_fireworksClip", new AudioClip { name = "fireworks" });
            // Hidden until the hatch plays.
            hatch.SetActive(false);
            Set(controller, "_hatchAnimation", animation);
        });
    }

    /// <summary>That hatch played out: its reward's fly-to-zoo clip reaches the door (the moshling kept).</summary>
    public static void WatchSpecialHatch()
    {
        Engine.RunUntil(() => Object.FindObjectOfType<SpecialMoshlingEggController>() != null, 600);
        SpecialMoshlingEggController egg = Object.FindObjectOfType<SpecialMoshlingEggController>();
        Animator reward = egg.transform.Find("Hatch/Reward").GetComponent<Animator>();
        // Waits until the reward has been given the FlyToZoo trigger; the clip's GoToDoor event is
        // then sent by hand.
        Engine.RunUntil(() => reward.SetTriggers.Contains("FlyToZoo"), 1200);
        reward.GetComponent<AnimationEventReciever>().OnAnimationEvent("GoToDoor");
        // A destroyed Unity object compares equal to null, so this waits for the controller to be
        // destroyed.
        Engine.RunUntil(() => egg == null, 200);
    }

    /// <summary>An egg game's celebration of the egg found (egg hunt, grabber), inactive under the scene's canvas.</summary>
    public static EggHuntCelebration Celebration(GameObject canvas)
    {
        GameObject celebrationObject = Child(canvas, "Celebration");
        EggHuntCelebration celebration = celebrationObject.AddComponent<EggHuntCelebration>();
        Set(celebration, "_fadeOverlay", Add<Image>(celebrationObject, "Fade"));
        Set(celebration, "_animator", celebrationObject.AddComponent<Animator>());
        Set(celebration, "_eventReciever", celebrationObject.AddComponent<AnimationEventReciever>());
        // Inactive until an egg game shows it.
        celebrationObject.SetActive(false);
        return celebration;
    }

    /// <summary>The shared_base MinigameSettings prefab every minigame opens.</summary>
    public static void BuildSettingsPrefab(GameObject prefab)
    {
        prefab.AddComponent<RectTransform>();
        MinigameSettingsView view = prefab.AddComponent<MinigameSettingsView>();
        GameObject panel = Child(prefab, "Panel");
        Set(view, "_panelGroup", panel);
        Set(view, "_inputBlocker", Child(prefab, "InputBlocker"));
        Set(view, "_continueButton", Add<Button>(panel, "Continue"));
        Set(view, "_retryButton", Add<Button>(panel, "Retry"));
        Set(view, "_exitButton", Add<Button>(panel, "Exit"));
    }

    private static void RegisterAppWidePrefabs()
    {
        Prefab("shared_base", "MinigameSettings", BuildSettingsPrefab);
        Prefab("shared_base", "ParentalGuidancePopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            ParentalGateView view = prefab.AddComponent<ParentalGateView>();
            Set(view, "_questionLabel", Add<Text>(prefab, "Question"));
            Set(view, "_answerLabel", Add<Text>(prefab, "Answer"));
            // Ten number buttons, Number0 to Number9, which AnswerParentalGate finds by name.
            Button[] numbers = new Button[10];
            for (int i = 0; i < numbers.Length; i++) numbers[i] = Add<Button>(prefab, "Number" + i);
            Set(view, "_numberButtons", numbers);
            Set(view, "_closeButton", Add<Button>(prefab, "Close"));
        });
        Prefab("shared_gdpr", "GDPR_PopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            GdprView view = prefab.AddComponent<GdprView>();
            Set(view, "_playButton", Add<Button>(prefab, "Play"));
            Set(view, "_contactButton", Add<Button>(prefab, "ReadMore"));
            Set(view, "_rafflesEyes", Child(prefab, "RafflesEyes"));
        });
        Prefab("shared_gdpr", "Membership_Removal_PopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            MembershipRemovalPopUp view = prefab.AddComponent<MembershipRemovalPopUp>();
            GameObject main = Child(prefab, "Main");
            GameObject message = Child(main, "Message");
            Set(view, "_mainPanel", main.GetComponent<RectTransform>());
            Set(view, "_messagePanel", message.GetComponent<RectTransform>());
            Set(view, "_playButton", Add<Button>(message, "Play"));
            Set(view, "_contactButton", Add<Button>(message, "Contact"));
            Set(view, "_headerLabel", Add<Text>(message, "Header"));
            Set(view, "_mainTxt", Add<Text>(message, "Text"));
            Set(view, "_giftPanel", Child(main, "Gift").GetComponent<RectTransform>());
        });
        Prefab("shared_monstarrating", "MonstarRatingView", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            MonstarRatingView view = prefab.AddComponent<MonstarRatingView>();
            MonstarsSpritesModel sprites = ScriptableObject.CreateInstance<MonstarsSpritesModel>();
            // Only the BASIC level has sprite data.
            sprites.monstarsSpritesData = new[] { new MonstarsSpritesData { monstarLevelType = MonstarLevelType.BASIC } };
            Set(view, "_animator", prefab.AddComponent<Animator>());
            Set(view, "_monstarsSpritesModel", sprites);
            Set(view, "_pointsStarIcon", Add<Image>(prefab, "Star"));
            Set(view, "_pointsAwarded", Add<TMPro.TextMeshProUGUI>(prefab, "Awarded"));
            Set(view, "_totalPoints", Add<TMPro.TextMeshProUGUI>(prefab, "Total"));
            Set(view, "_levelUpLabel", Add<TMPro.TextMeshProUGUI>(prefab, "LevelUp"));
            Set(view, "_levelNumberLabel", Add<TMPro.TextMeshProUGUI>(prefab, "Level"));
            Set(view, "_previousStarIcon", Add<Image>(prefab, "PreviousStar"));
            Set(view, "_newStarIcon", Add<Image>(prefab, "NewStar"));
            // The view gets no star pieces.
            Set(view, "_starPieces", new Image[0]);
        });
        Prefab("shared_monstarrating", "MonstarTutorialPopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            MonstarTutorialPopUpView view = prefab.AddComponent<MonstarTutorialPopUpView>();
            Set(view, "_closeButton", Add<Button>(prefab, "Close"));
            Set(view, "_continueButton", Add<Button>(prefab, "Continue"));
            Set(view, "_titleText", Add<Text>(prefab, "Title"));
            Set(view, "_instructionsText", Add<Text>(prefab, "Instructions"));
        });
        Prefab("shared_monstarrating", "MonstarLockedPopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            MonstarLockedPopUp view = prefab.AddComponent<MonstarLockedPopUp>();
            MonstarsSpritesModel sprites = ScriptableObject.CreateInstance<MonstarsSpritesModel>();
            sprites.monstarsSpritesData = new[] { new MonstarsSpritesData { monstarLevelType = MonstarLevelType.BASIC } };
            Set(view, "_monstarsSpritesModel", sprites);
            Set(view, "_closeBtn", Add<Button>(prefab, "Close"));
            Set(view, "_headerLabel", Add<Text>(prefab, "Header"));
            Set(view, "_bodyLabel", Add<Text>(prefab, "Body"));
            Set(view, "_startImage", Add<Image>(prefab, "Star"));
            Set(view, "_levelLabel", Add<Text>(prefab, "Level"));
        });
        Prefab("shared_map", "Settings", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            SettingsView view = prefab.AddComponent<SettingsView>();
            Set(view, "_toggleParent", Child(prefab, "Toggles"));
            // Each toggle and button object is named after the field it fills.
            foreach (string toggle in new[] { "_musicToggle", "_sfxToggle", "_tutorialTextToggle" }) Set(view, toggle, Add<Toggle>(prefab, toggle));
            foreach (string button in new[] { "_saveButton", "_contactButton", "_faqButton", "_privacyButton", "_backButton", "_clickOutside" })
                Set(view, button, Add<Button>(prefab, button));
            Set(view, "_upsellBanner", Child(prefab, "Upsell"));
            Set(view, "_title", Add<LocaleText>(prefab, "Title"));
            Set(view, "_versionText", Add<Text>(prefab, "Version"));
        });
    }
}
