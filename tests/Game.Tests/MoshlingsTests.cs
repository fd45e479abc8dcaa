// Moshlings, eggs and the new user intro (jobs 6, 7, 8 and 40): the Introduction, MoshlingCollection and Bumbletron
// scenes the test registers, loaded through the Game scene (GameScene) as the game loads them; taps through the
// engine's input and the animation clips' events played as the animators' triggers ask for them.
using System.Collections.Generic;
using System.Linq;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class MoshlingsTests
{
    // The animation clips: a trigger plays a clip whose events the AnimationEventReciever beside the animator gets.
    private static readonly Dictionary<string, string[]> ClipEvents = new Dictionary<string, string[]>
    {
        { "SuckerDown", new[] { "SuckerLowered" } }, { "Sucked", new[] { "SuckUpEgg" } }, { "SuckerUp", new[] { "SuckerUp" } },
        { "SuckerSpitOut", new[] { "DropL", "DropC", "DropR" } }, { "Dropped", new[] { "EggLand" } }, { "Hatch", new[] { "HatchComplete" } },
        { "SuckMoshling", new[] { "SuckUpMoshling" } }, { "SprayPaint", new[] { "SwitchMoshling" } }
    };

    public MoshlingsTests()
    {
        GameHost.FreshStart();
    }

    private static void PlayAnimations(int frames = 10)
    {
        for (int frame = 0; frame < frames; frame++)
        {
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                foreach (string trigger in animator.SetTriggers.ToList())
                {
                    animator.ResetTrigger(trigger);
                    AnimationEventReciever reciever = animator.GetComponent<AnimationEventReciever>();
                    string[] events;
                    if (reciever != null && ClipEvents.TryGetValue(trigger, out events))
                        foreach (string clipEvent in events) reciever.OnAnimationEvent(clipEvent);
                }
            }
            Engine.Step();
        }
    }

    private static void TapAt(Vector3 worldPosition)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(worldPosition);
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    private static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    // Job 6: the new user intro

    [Fact]
    public void NewUserChoosesEggsHatchesThemPicksColoursAndNamesAMoshlingThatBecomesTheAdoptedFavourite()
    {
        Engine.RegisterScene("Introduction", BuildIntroductionScene);
        for (int type = 1; type <= 30; type++)
            for (int colour = 1; colour <= 4; colour++) GameScene.ServeMoshlingBundle(string.Format("custom{0}-{1}", type, colour));
        GameController game = GameScene.Start();
        MoshlingLibrary library = game.GameModel.MoshlingLibrary;
        List<int> offered = library.MoshlingGenerator.adoptableMoshlings.Take(3).ToList();
        NewUserIntroductionController intro = GameScene.WaitForPlayArea<NewUserIntroductionController>();
        EggSelectionView selection = intro.GetComponentInChildren<EggSelectionView>(true);
        Assert.True(Engine.RunUntil(() => selection.gameObject.activeInHierarchy, 400));
        Engine.Run(50);

        foreach (EggSelectionEgg egg in selection.GetComponentsInChildren<EggSelectionEgg>().Take(3)) TapAt(egg.transform.position);
        PlayAnimations(120);
        EggHatchingView hatching = intro.GetComponentInChildren<EggHatchingView>(true);
        Assert.True(Engine.RunUntil(() => hatching.gameObject.activeInHierarchy, 400));
        PlayAnimations();

        foreach (IntroEggHatchController egg in hatching.GetComponentsInChildren<IntroEggHatchController>()) TapAt(egg.transform.position);
        PlayAnimations(20);
        hatching.transform.Find("CentreMoshling").GetComponent<Button>().onClick.Invoke();
        PlayAnimations(80);
        MoshlingColouringView colouring = intro.GetComponentInChildren<MoshlingColouringView>(true);
        Assert.True(Engine.RunUntil(() => colouring.gameObject.activeInHierarchy, 400));
        PlayAnimations();

        colouring.transform.Find("ColouringUI/Colour2").GetComponent<Button>().onClick.Invoke();
        PlayAnimations();
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Engine.Run(40);
        InputField name = colouring.GetComponentInChildren<InputField>();
        name.text = "Poopsy";
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Assert.True(colouring.transform.Find("EnterName/Error").gameObject.activeSelf);
        Engine.Run(30);
        Assert.Equal("", name.text);
        Assert.Null(library.GetAdoptedMoshling());
        name.text = "Bubbles";
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => library.GetAdoptedMoshling() != null && library.favouriteMoshling != null, 400));

        CustomMoshlingInfo adopted = (CustomMoshlingInfo)library.GetAdoptedMoshling().moshlingInfo;
        Assert.Equal("Bubbles", adopted.moshlingName);
        Assert.Equal(offered[1], adopted.customType);
        Assert.Equal(string.Format("custom{0}-3", offered[1]), adopted.filename);
        Assert.True(library.GetAdoptedMoshling().Obtained);
        Assert.Same(library.GetAdoptedMoshling(), library.favouriteMoshling);
        Assert.Equal(MoshlingLibrary.CUSTOM_MOSHLING_START_INDEX.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.FAVOURITE_MOSHLING));
        Assert.Equal(GameServer.CustomCodeLength, adopted.code.Length);
    }

    private class EventLog : IEventListener
    {
        public readonly List<IEvent> events = new List<IEvent>();

        public EventLog(params string[] names)
        {
            foreach (string name in names) Singleton<EventManager>.Instance.AddListener(this, name);
        }

        public bool HandleEvent(IEvent evt)
        {
            events.Add(evt);
            return true;
        }
    }

    [Fact]
    public void AMoshlingNotRegisteredOfflineIsRegisteredOnRetryUnderACodeAFriendCanLookUp()
    {
        GameHost.BootstrapBehindTheLicence();
        MoshlingLibrary library = new GameModel().MoshlingLibrary;
        EventLog registered = new EventLog(MoshlingRegisteredEvent.NAME);
        CodeGenerator generator = new GameObject("Intro").AddComponent<CodeGenerator>();
        bool? success = null;
        string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1");
        generator.GenerateCustomMoshling("Bubbles", 4, 2, library, ok => success = ok);
        Engine.RunUntil(() => success != null, 400);
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
        Assert.False(success);
        Assert.Null(library.GetAdoptedMoshling());
        Assert.Empty(registered.events);

        success = null;
        generator.Retry();
        Engine.RunUntil(() => success != null, 400);
        Assert.True(success);
        CustomMoshlingInfo adopted = (CustomMoshlingInfo)library.GetAdoptedMoshling().moshlingInfo;
        Assert.Equal(adopted.moshlingID, ((MoshlingRegisteredEvent)Assert.Single(registered.events)).moshlingID);
        Assert.Equal("custom5-3", adopted.filename);
        Assert.NotEqual(adopted.likesID, adopted.dislikesID);
        Assert.Contains(adopted.moshlingID.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.CUSTOM_MOSHLINGS));

        CustomMoshlingInfo looked = null;
        FriendlyInfoService friend = new GameObject("Friend").AddComponent<FriendlyInfoService>();
        friend.Setup(info => looked = info, error => Assert.Fail(error));
        friend.RequestDetails(adopted.code);
        Engine.RunUntil(() => looked != null, 400);
        Assert.Equal(adopted.Serialize().Substring(adopted.Serialize().IndexOf('#')), looked.Serialize().Substring(looked.Serialize().IndexOf('#')));
    }

    private static void BuildIntroductionScene()
    {
        GameObject root = Root("NewUserIntroduction");
        NewUserIntroductionController controller = root.AddComponent<NewUserIntroductionController>();
        Set(controller, "_introFade", Child(root, "Fade", false).AddComponent<SpriteRenderer>());
        Set(controller, "_restoreBackupButton", Add<Button>(root, "RestoreBackup"));
        Set(controller, "_music", Clip("intro_music"));
        Set(controller, "_sharedMoshlingSFX", new[] { Clip("shared") });
        Set(controller, "_suckerDropAudioClip", Clip("sucker_drop"));

        GameObject loadingScreen = Child(root, "LoadingScreen");
        IntroLoadingScreenView loading = loadingScreen.AddComponent<IntroLoadingScreenView>();
        Set(loading, "_pipe", Child(loadingScreen, "Pipe").transform);
        Set(loading, "_bulge", Child(loadingScreen, "Bulge").transform);
        Set(loading, "_background", Add<Image>(loadingScreen, "Background"));
        Set(loading, "_backgroundColours", new[] { Color.white, Color.red });
        loadingScreen.SetActive(false);
        Set(controller, "_introLoadingScreenView", loading);

        GameObject screens = Child(root, "Screens", false);
        Set(controller, "_eggSelectionView", BuildEggSelection(screens));
        Set(controller, "_eggHatchingView", BuildEggHatching(screens));
        Set(controller, "_colouringView", BuildColouring(screens));
        Set(controller, "_revealAnimation", BuildReveal(root));
        Activate(root);
    }

    private static (GameObject, Animator, AnimationEventReciever) Animated(GameObject parent, string name)
    {
        GameObject go = Child(parent, name, false);
        return (go, go.AddComponent<Animator>(), go.AddComponent<AnimationEventReciever>());
    }

    private static EggSelectionView BuildEggSelection(GameObject screens)
    {
        GameObject screen = Child(screens, "EggSelection", false);
        EggSelectionView view = screen.AddComponent<EggSelectionView>();
        Set(view, "_restoreBackupButton", Add<Button>(screen, "RestoreBackup"));
        List<EggSelectionEgg> eggs = new List<EggSelectionEgg>();
        for (int i = 0; i < 4; i++)
        {
            GameObject eggObject = Child(screen, "Egg" + i, false);
            eggObject.transform.position = new Vector3(-3f + 2f * i, -2f, 0f);
            eggObject.AddComponent<CircleCollider2D>();
            EggSelectionEgg egg = eggObject.AddComponent<EggSelectionEgg>();
            egg.eggView = Animated(eggObject, "EggView").Item1.AddComponent<EggView>();
            egg.shadow = Child(eggObject, "Shadow", false);
            eggs.Add(egg);
        }
        Set(view, "_eggs", eggs);
        GameObject arm = Child(screen, "SuckerArm", false);
        arm.transform.position = new Vector3(0f, 4f, 0f);
        var sucker = Animated(arm, "Sucker");
        Set(view, "_sucker", sucker.Item1);
        Set(view, "_suckerAnimator", sucker.Item2);
        Set(view, "_suckerAnimEventReciever", sucker.Item3);
        foreach (string clip in new[] { "_factoryClip", "_eggJumpClip", "_suckerMoveDownAudioClip", "_suckerMoveUpAudioClip", "_suckerSuckAudioClip", "_eggEnterPipeClip", "_stageCompleteClip" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        Set(view, "_selectEggClips", new[] { Clip("select1"), Clip("select2"), Clip("select3") });
        return view;
    }

    private static EggHatchingView BuildEggHatching(GameObject screens)
    {
        GameObject screen = Child(screens, "EggHatching", false);
        EggHatchingView view = screen.AddComponent<EggHatchingView>();
        GameObject arm = Child(screen, "SuckerArm", false);
        var sucker = Animated(arm, "Sucker");
        Set(view, "_sucker", sucker.Item1);
        Set(view, "_suckerAnimator", sucker.Item2);
        Set(view, "_suckerAnimEventReciever", sucker.Item3);
        GameObject crack = Engine.CreatePrefab("Crack");
        crack.AddComponent<SpriteRenderer>();
        List<IntroEggHatchController> controllers = new List<IntroEggHatchController>();
        List<Transform> holders = new List<Transform>();
        List<GameObject> shadows = new List<GameObject>();
        string[] sides = { "Left", "Centre", "Right" };
        for (int i = 0; i < 3; i++)
        {
            var egg = Animated(screen, sides[i] + "Egg");
            egg.Item1.transform.position = new Vector3(-3f + 3f * i, -1f, 0f);
            egg.Item1.AddComponent<PolygonCollider2D>();
            IntroEggHatchController hatch = egg.Item1.AddComponent<IntroEggHatchController>();
            Set(hatch, "_midSectionCollider", Child(egg.Item1, "MidSection", false).AddComponent<PolygonCollider2D>());
            Set(hatch, "_centralCrackPrefabs", new[] { crack });
            Set(hatch, "_edgeCrackPrefabs", new[] { crack });
            Set(hatch, "_crackSounds", new[] { Clip("crack") });
            Set(hatch, "_eggSpawnPoints", Child(egg.Item1, "SpawnPoint", false).transform);
            controllers.Add(hatch);
            holders.Add(Animated(screen, sides[i] + "Holder").Item1.transform);
            shadows.Add(Animated(screen, sides[i] + "Shadow").Item1);
            Set(view, "_" + sides[i].ToLower() + "MoshlingButton", Add<Button>(screen, sides[i] + "Moshling"));
        }
        Set(view, "_hatchControllers", controllers);
        Set(view, "_moshlingHolders", holders);
        Set(view, "_shadows", shadows);
        foreach (string clip in new[] { "_eggDroppedClip", "_eggHatchedClip", "_moshlingLandClip", "_moshlingSelectedClip", "_pipeEnterClip", "_pipeDownClip", "_hooverClip" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        Set(view, "_moshlingsChattering", new[] { Clip("chatter1"), Clip("chatter2"), Clip("chatter3") });
        Set(view, "_backButton", Add<Button>(screen, "Back"));
        return view;
    }

    private static MoshlingColouringView BuildColouring(GameObject screens)
    {
        GameObject screen = Child(screens, "Colouring", false);
        screen.SetActive(false);
        MoshlingColouringView view = screen.AddComponent<MoshlingColouringView>();
        var sucker = Animated(screen, "Sucker");
        Set(view, "_sucker", sucker.Item1);
        Set(view, "_moshlingHolder", Animated(screen, "MoshlingHolder").Item1.transform);
        GameObject ui = Child(screen, "ColouringUI");
        Set(view, "_colouringUI", ui);
        List<Button> colours = new List<Button>();
        for (int i = 0; i < 4; i++)
        {
            Button colour = Add<Button>(ui, "Colour" + i);
            colour.gameObject.AddComponent<Image>();
            colours.Add(colour);
        }
        Set(view, "_buttons", colours);
        Set(view, "_backButton", Add<Button>(ui, "Back"));
        Set(view, "_confirmButton", Add<Button>(ui, "Confirm"));
        Set(view, "_moshlingButton", Add<Button>(ui, "Moshling"));
        Set(view, "_animator", Animated(screen, "Pipes").Item2);
        Set(view, "_paintCloud", Child(screen, "PaintCloud"));
        GameObject naming = Child(screen, "EnterName");
        naming.SetActive(false);
        EnterNameView name = naming.AddComponent<EnterNameView>();
        Set(name, "_nameInputField", Add<InputField>(naming, "Name"));
        Set(name, "_invalidTint", Child(naming, "InvalidTint"));
        Set(name, "_errorMessage", Child(naming, "Error"));
        Set(view, "_nameView", name);
        foreach (string clip in new[] { "_pipesEnterClip", "_pipesOverClip", "_moshlingDropClip", "_sprayClip", "_snozzleClip" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        return view;
    }

    private static IntroRevealAnimation BuildReveal(GameObject root)
    {
        GameObject reveal = Child(root, "Reveal");
        IntroRevealAnimation view = reveal.AddComponent<IntroRevealAnimation>();
        var target = Animated(reveal, "MoshlingTarget");
        Set(view, "_moshlingTarget", target.Item1.transform);
        Set(view, "_moshlingParticles", Child(reveal, "Particles"));
        Set(view, "_blueBackground", Child(reveal, "BlueBackground").transform);
        Set(view, "_moshlingNameHolder", Child(reveal, "NameHolder").transform);
        Set(view, "_letterHolder", Child(reveal, "Letters").transform);
        Set(view, "_moshlingSpeciesLabel", Add<Text>(reveal, "Species"));
        Set(view, "_blimp", Child(reveal, "Blimp"));
        Set(view, "_blimpNameLabel", Add<Text>(reveal, "BlimpName"));
        Set(view, "_colouringView", Child(reveal, "ColouringBackground"));
        Set(view, "_sanctuaryBackground", Child(reveal, "SanctuaryBackground"));
        Set(view, "_animator", reveal.AddComponent<Animator>());
        Set(view, "_fireworks", Enumerable.Range(0, 5).Select(i => Child(reveal, "Firework" + i)).ToList());
        Set(view, "_confetti", Child(reveal, "Confetti"));
        Set(view, "_treehouseButton", Child(reveal, "TreehouseButton"));
        Set(view, "_treehouseMoshlingImage", Add<Image>(reveal, "TreehouseMoshling"));
        Set(view, "_canvas", reveal.AddComponent<Canvas>());
        Set(view, "_moshlingCode", Child(reveal, "Code"));
        Set(view, "_codeText", Add<Text>(reveal, "CodeText"));
        CodeView code = Add<CodeView>(reveal, "CodeSeeds");
        Set(code, "_seedSprites", Enumerable.Range(0, 10).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray());
        Set(code, "_codeImages", Enumerable.Range(0, 10).Select(i => Add<Image>(code.gameObject, "Seed" + i)).ToArray());
        Set(view, "_codeView", code);
        Set(view, "_codeConfirmButton", Add<Button>(reveal, "CodeConfirm"));
        IntroRevealAlphabet alphabet = Add<IntroRevealAlphabet>(reveal, "Alphabet");
        Set(alphabet, "_moshlingNameHolder", Child(reveal, "AlphabetName").transform);
        Set(alphabet, "_letterHolder", Child(reveal, "AlphabetLetters").transform);
        Set(view, "_alphabetAnimation", alphabet);
        foreach (string clip in new[] { "_fireworksClip", "_celebrationMusicClip", "_drumRollClip", "_tadaaClip", "_horrayClip", "_moshlingFlyToZooSfx" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        return view;
    }
}
