// The host's part of the Bootstrap scene: its root objects with their serialized fields, and the shared_base prefabs
// the bootstrap loads, made of the game's own components.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static SceneHost;

/// <summary>
/// Register gives the engine Build for the "Bootstrap" scene and adds the shared_base prefab
/// builders; Build creates five root objects and passes each component its fields by name through
/// Set.
/// </summary>
public static class BootstrapScene
{
    /// <summary>
    /// JSON text that Build wraps in a TextAsset named "ServiceBinding" for the controller's
    /// _serviceBinding field.
    /// </summary>
    public const string ServiceBinding =
        "{ \"service\": \"https://licence.example/v1/licence/check\", \"product\": \"com.example.treehouse\" }";

    /// <summary>
    /// Order matters: Build makes one AudioSource per entry and later takes sources[7] as the video
    /// sound, which is "Video" only while that name stays eighth. Each name must also match a mixer
    /// group.
    /// </summary>
    private static readonly string[] AudioChannels =
        { "Button", "SFX", "MusicA", "MusicB", "VO", "MuffledSfx", "LoopingSfx", "Video", "Moshling" };

    /// <summary>The scene bundles each play area needs loaded before it opens (the SceneBundlesDependencies asset).</summary>
    public static readonly Dictionary<string, string[]> SceneBundles = new Dictionary<string, string[]>
    {
        { "Sanctuary", new[] { "scene_sanctuary", "shared_eggcontroller" } },
        { "Googenheim", new[] { "scene_googenheim" } },
        { "MinigameTemplate", new[] { "scene_minigametemplate" } },
        { "DodgyDealz", new[] { "shared_dodgydealz" } },
        { "EggGrab", new[] { "shared_eggcontroller" } },
        { "EggSlide", new[] { "scene_eggslide", "shared_eggcontroller" } },
        { "Fenletec", new[] { "scene_fenletec" } },
        { "Introduction", new[] { "scene_introduction", "shared_audio_moshlingnames" } },
        { "MoshlingCollection", new[] { "scene_moshlingcollection", "shared_miscellaneous", "shared_codecracker", "shared_treasurechests", "shared_eggcontroller" } },
        { "Bumbletron", new[] { "scene_bumbletron" } },
        { "ShopGrossery", new[] { "scene_shopgrossery", "shared_miscellaneous", "shared_eggcontroller" } },
        { "ShopDIY", new[] { "scene_shopdiy", "shared_miscellaneous", "shared_eggcontroller" } },
        { "PuzzlePalace", new[] { "scene_puzzlepalace" } },
        { "EggMatch", new[] { "scene_eggmatch" } },
        { "MoshiSlide", new[] { "scene_moshislide" } },
        { "EggHunt", new[] { "scene_egghunt", "shared_egghunt", "shared_eggcontroller" } },
        { "TwistmasTree", new[] { "shared_twistmas" } },
        { "IceCream", new[] { "shared_icecream" } },
        { "FlickNMix", new[] { "scene_flicknmix" } },
        { "PotionCommotion", new[] { "scene_potioncommotion" } },
        { "Treehouse", new[] { "scene_treehouse", "shared_treehouse", "shared_treehouse_kitchen", "shared_miscellaneous", "shared_treehouse_giftroom", "shared_mailbox", "shared_treehouse_hall", "shared_codecracker", "shared_treasurechests", "shared_eggcontroller", "shared_dailywheel" } },
        { "Map", new[] { "scene_map", "shared_map", "shared_eggcontroller", "shared_mailbox", "shared_codecracker", "shared_treasurescanner", "shared_treasurechests", "shared_miscellaneous" } },
        { "Arcade", new[] { "scene_arcade", "shared_arcade_icons", "shared_eggcontroller", "shared_miscellaneous" } },
        { "ShoppingCentre", new[] { "scene_shoppingcentre", "shared_eggcontroller", "shared_miscellaneous" } }
    };

    /// <summary>The items bundles the game loads at its start and keeps (the permanent list's items): the art of the
    /// items the shops sell, which their views read as they open.</summary>
    public static readonly string[] ItemsBundles = { "items-food", "items-furniture", "items-decoration_door", "items-decoration_floor", "items-decoration_wall", "items-decoration_window" };

    /// <summary>
    /// Program calls this before it loads the "Bootstrap" scene, so Build and the prefab builders
    /// are in place by then.
    /// </summary>
    public static void Register()
    {
        // The name here must match the one Program passes to SceneManager.LoadScene.
        Engine.RegisterScene("Bootstrap", Build);
        RegisterSharedBasePrefabs();
    }

    /// <summary>
    /// Builds the audio, video, canvas, event system and controller roots in that order, since the
    /// controller's fields take the audio manager, video manager and canvas made before it.
    /// </summary>
    private static void Build()
    {
        AudioMixer mixer = new AudioMixer { name = "Master" };
        GameObject audioRoot = Root("AudioManager");
        AudioSource[] sources = new AudioSource[AudioChannels.Length];
        for (int i = 0; i < AudioChannels.Length; i++)
        {
            // Each channel gets its own child under AudioManager, named after the channel and
            // carrying one AudioSource.
            sources[i] = Child(audioRoot, AudioChannels[i], false).AddComponent<AudioSource>();
            sources[i].playOnAwake = false;
            // Takes the first group FindMatchingGroups returns for the channel name; an empty
            // result makes [0] throw an IndexOutOfRangeException.
            sources[i].outputAudioMixerGroup = mixer.FindMatchingGroups(AudioChannels[i])[0];
            // Loops for names starting with "Music" and for "LoopingSfx": here MusicA, MusicB and
            // LoopingSfx loop, and the other six play once.
            sources[i].loop = AudioChannels[i].StartsWith("Music") || AudioChannels[i] == "LoopingSfx";
            // Both music sources start at volume 0; the other sources keep their default volume.
            if (AudioChannels[i].StartsWith("Music")) sources[i].volume = 0f;
        }
        AudioManager audioManager = audioRoot.AddComponent<AudioManager>();
        Set(audioManager, "_audioMixer", mixer);
        // Maps three button enum values to clip names; only these three are listed.
        Set(audioManager, "_enumeratedAudioClips", new List<EnumeratedAudioClip>
        {
            new EnumeratedAudioClip { clipEnum = AudioClipEnum.BUTTON, audioClipName = "button" },
            new EnumeratedAudioClip { clipEnum = AudioClipEnum.BUTTON_PRESS_GENERIC, audioClipName = "button_press_generic" },
            new EnumeratedAudioClip { clipEnum = AudioClipEnum.BUTTON_PRESS_SECONDARY, audioClipName = "button_press_secondary" }
        });
        List<MoshlingAudioClipCount> clipCounts = new List<MoshlingAudioClipCount>();
        // One entry per value of MoshlingAudioClipEnum, each claiming three audio files, so the
        // array grows with the enum.
        foreach (MoshlingAudioClipEnum clip in System.Enum.GetValues(typeof(MoshlingAudioClipEnum)))
            clipCounts.Add(new MoshlingAudioClipCount { moshlingClip = clip, numberOfAudioFiles = 3 });
        Set(audioManager, "_moshlingClipCounts", clipCounts.ToArray());

        GameObject videoRoot = Root("VideoManager", true);
        // Sorting order 100 draws this canvas above canvases left at the default order 0, such as
        // BootstrapCanvas.
        videoRoot.AddComponent<Canvas>().sortingOrder = 100;
        videoRoot.AddComponent<CanvasScaler>();
        VideoManager videoManager = videoRoot.AddComponent<VideoManager>();
        // sources[7] is the "Video" channel's source, tied to the AudioChannels order.
        Set(videoManager, "_audioSource", sources[7]);

        GameObject canvasRoot = Root("BootstrapCanvas", true);
        Canvas canvas = canvasRoot.AddComponent<Canvas>();
        canvasRoot.AddComponent<CanvasScaler>();
        // The raycaster, with the EventSystem made below, lets this canvas's UI receive pointer
        // input.
        canvasRoot.AddComponent<GraphicRaycaster>();

        GameObject eventSystem = Root("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        GameObject controllerRoot = Root("BootstrapController");
        BootstrapController controller = controllerRoot.AddComponent<BootstrapController>();
        Set(controller, "_serviceBinding", new TextAsset(ServiceBinding) { name = "ServiceBinding" });
        Set(controller, "_audioManager", audioManager);
        Set(controller, "_videoManager", videoManager);
        Set(controller, "_bootstrapCanvas", canvas);
        // Every folder directly under StreamingAssets is listed as a shipped bundle, read from
        // disk when Build runs.
        controller.streamingAssetsBundleList = BundleList(ShippedBundles());
        // Four bundle names are permanent, plus the "thumbnails" moshling bundle and the six
        // ItemsBundles names added below.
        controller.permanentAssetsBundleList = BundleList("shared_base", "shared_configs", "shared_audio_moshling", "shared_monstarrating");
        controller.permanentAssetsBundleList.moshlingBundleNames.Add("thumbnails");
        controller.permanentAssetsBundleList.itemsBundleNames.AddRange(ItemsBundles);
        // Called with no names, BundleList gives a list that starts empty.
        controller.bundleToCacheList = BundleList();
        SceneBundlesDependencies dependencies = ScriptableObject.CreateInstance<SceneBundlesDependencies>();
        dependencies.scenesList = new List<BundlesDependencies>();
        // One BundlesDependencies per SceneBundles entry; new List copies each array, so edits to
        // the model's lists leave SceneBundles untouched.
        foreach (KeyValuePair<string, string[]> scene in SceneBundles)
            dependencies.scenesList.Add(new BundlesDependencies { sceneName = scene.Key, bundlesList = new List<string>(scene.Value) });
        Set(controller, "_sceneBundlesDependenciesModel", dependencies);

        // The five roots are activated together, only after every field above has been set.
        Activate(audioRoot, videoRoot, canvasRoot, eventSystem, controllerRoot);
    }

    /// <summary>The bundles the build ships in StreamingAssets: one folder each.</summary>
    private static string[] ShippedBundles()
    {
        // Keeps only the last path segment of each subfolder, so ".../StreamingAssets/shared_base"
        // gives "shared_base"; loose files are ignored, and a missing StreamingAssets folder makes
        // GetDirectories throw.
        return System.Array.ConvertAll(System.IO.Directory.GetDirectories(Application.streamingAssetsPath), System.IO.Path.GetFileName);
    }

    private static BundleListModel BundleList(params string[] sceneBundles)
    {
        BundleListModel list = ScriptableObject.CreateInstance<BundleListModel>();
        // The names always go into scenesBundleNames; callers add moshling or item names
        // themselves afterwards.
        list.scenesBundleNames.AddRange(sceneBundles);
        return list;
    }

    private static Text Label(GameObject parent, string name, string text = "")
    {
        // Adds a Text on a child called name; the text defaults to empty, as the ErrorPopUp labels
        // leave it.
        Text label = Add<Text>(parent, name);
        label.text = text;
        return label;
    }

    private static Button TextButton(GameObject parent, string name)
    {
        Button button = Add<Button>(parent, name);
        // The button's child label shows the button's own name, so TextButton(prefab, "Retry")
        // reads "Retry".
        Label(button.gameObject, "Label", name);
        return button;
    }

    private static void RegisterSharedBasePrefabs()
    {
        // All four builders are registered under the shared_base bundle; loadingscreen reuses the
        // public BuildLoadingScreen.
        Prefab("shared_base", "loadingscreen", BuildLoadingScreen);
        Prefab("shared_base", "OfflineGroup", prefab =>
        {
            // Each prefab gets a RectTransform before its view and children are added.
            prefab.AddComponent<RectTransform>();
            OfflineView view = prefab.AddComponent<OfflineView>();
            Set(view, "_messageLabel", Label(prefab, "Message", "You are offline"));
            Set(view, "_retryButton", TextButton(prefab, "Retry"));
            Set(view, "_cancelButton", TextButton(prefab, "Cancel"));
        });
        Prefab("shared_base", "ErrorPopUp", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            ErrorPopUpView view = prefab.AddComponent<ErrorPopUpView>();
            Set(view, "_titleLabel", Label(prefab, "Title"));
            Set(view, "_messageLabel", Label(prefab, "Message"));
            Set(view, "_okButton", TextButton(prefab, "Ok"));
        });
        Prefab("shared_base", "fullscreenvideoplayer", prefab =>
        {
            prefab.AddComponent<RectTransform>();
            GameObject background = Child(prefab, "Background");
            // The Background child is a black Image, later passed to the view as _background.
            background.AddComponent<Image>().color = Color.black;
            VideoPlayer videoPlayer = prefab.AddComponent<VideoPlayer>();
            FullScreenVideoPlayer view = prefab.AddComponent<FullScreenVideoPlayer>();
            GameObject loader = Child(prefab, "Loader");
            Image progress = Add<Image>(loader, "Progress");
            // The loader, with its Progress image, starts inactive.
            loader.SetActive(false);
            Set(view, "_videoPlayer", videoPlayer);
            Set(view, "_videoImage", Add<RawImage>(prefab, "Video"));
            Set(view, "_background", background);
            Set(view, "_videoLoader", loader);
            Set(view, "_videoLoaderProgressBar", progress);
        });
    }

    /// <summary>The shared_base "loadingscreen" prefab (the Game scene's PlayAreaController also references it).</summary>
    public static void BuildLoadingScreen(GameObject prefab)
    {
        prefab.AddComponent<RectTransform>();
        LoadingScreenView view = prefab.AddComponent<LoadingScreenView>();
        // Two hints, for the Map and Treehouse scenes, both using the "Buster" sprite from
        // shared_base with two variations each.
        LoadingHintsModel hints = ScriptableObject.CreateInstance<LoadingHintsModel>();
        hints.loadingHintModelArray = new[]
        {
            new LoadingHintModel { sceneName = "Map", bundleName = "shared_base", spriteName = "Buster", hintsVariationAmount = 2 },
            new LoadingHintModel { sceneName = "Treehouse", bundleName = "shared_base", spriteName = "Buster", hintsVariationAmount = 2 }
        };
        GameObject screen = Child(prefab, "LoadingScreen");
        Set(view, "_loadingHintsModel", hints);
        // The cast needs the LoadingScreen child's transform to be a RectTransform; a plain
        // Transform would throw InvalidCastException.
        Set(view, "_loadingScreen", (RectTransform)screen.transform);
        Set(view, "_loadingBar", Add<Image>(screen, "LoadingBar"));
        Set(view, "_hintImage", Add<Image>(screen, "Hint"));
        Set(view, "_titleLabel", Label(screen, "Title"));
        Set(view, "_descriptionLabel", Label(screen, "Description"));
        Set(view, "_pourcentageLabel", Label(screen, "Percentage"));
    }
}
