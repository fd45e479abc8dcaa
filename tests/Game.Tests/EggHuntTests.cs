// Egg hunt and hidden eggs: the egg hunt started from the Sanctuary's button in the Game scene, its egg
// found by a tap once the tutorial is dismissed, celebrated and awarded as the daily egg, and the way back to the
// Sanctuary, which disposes the hunt; then the eggs hidden on the map found by taps, the views set up as
// MapPlayAreaController sets them up, the rewards caught as the game's award events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneHost;
using Object = UnityEngine.Object;

public class EggHuntTests
{
    /// <summary>
    /// These are the four map spots. BuildMapScene puts spot i at x = i*2 - 3, that is at -3, -1, 1
    /// and 3, all at y = -2.
    /// </summary>
    private static readonly HiddenEggSpot[] MapSpots =
        { HiddenEggSpot.MAP_SPOT_1, HiddenEggSpot.MAP_SPOT_2, HiddenEggSpot.MAP_SPOT_3, HiddenEggSpot.MAP_SPOT_4 };

    // The animation clips: a trigger plays a clip whose event the AnimationEventReciever beside the animator gets.
    private static readonly Dictionary<string, string[]> ClipEvents = new Dictionary<string, string[]>
    {
        { "show", new[] { "addEgg" } }, { "addEgg", new[] { "hide" } }, { "hide", new[] { "done" } },
        { "lastEggFound", new[] { "lastEggFoundDone" } }, { "Play", new[] { "OnAnimEnd" } }
    };

    /// <summary>
    /// One listener collects the award, redeemed and tutorial events, in the order they are raised,
    /// for the tests to inspect.
    /// </summary>
    private readonly AwardListener _awards = new AwardListener();
    private GameModel _gameModel;

    public EggHuntTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>
    /// The listener records every event it is given and returns true. For an AwardMonstarEvent it
    /// calls onComplete at once, so the egg flow waiting on that award carries on without any UI.
    /// </summary>
    private class AwardListener : IEventListener
    {
        public readonly List<IEvent> events = new List<IEvent>();

        public bool HandleEvent(IEvent evt)
        {
            events.Add(evt);
            AwardMonstarEvent monstars = evt as AwardMonstarEvent;
            if (monstars != null) monstars.onComplete();
            return true;
        }
    }

    [Fact]
    public void TwoHiddenEggsTappedOnTheMapAreCollectedOneAfterTheOtherAsMoshlingsHatched()
    {
        StartGame();
        HiddenEggsModel hiddenEggs = _gameModel.HiddenEggsModel;
        HiddenEggView[] views = SetUpMap(hiddenEggs);
        // The test needs at least two eggs still hidden on the map, one for each tap.
        Assert.True(views.Length >= 2);
        // SetUpMap drops the views of spots without an egg, so every view that is left must stand
        // on a spot that has one.
        Assert.All(views, v => Assert.True(hiddenEggs.DoEggSpotHaveHiddenEgg(Spot(v))));

        // A tap at screen point (20, 20) hits no egg and must not lock egg collection.
        InventoryScene.TapAt(Vector3.one * 20f);
        Assert.False(hiddenEggs.IsEggCollectionLocked());
        // WorldToScreenPoint turns the egg's world position into the screen point that the tap
        // uses.
        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(views[0].transform.position));
        Engine.Run(10);
        // PlayAnimations fires the clip events so the find sequence runs to its end; the two
        // frames after it let the hatch follow.
        PlayAnimations();
        Engine.Run(2);

        MoshlingRedeemedEvent redeemed = Assert.Single(_awards.events.OfType<MoshlingRedeemedEvent>());
        Assert.NotNull(_gameModel.MoshlingLibrary.GetMoshlingModel(redeemed.moshlingID));
        // The name is read before the destroyed check. Unity's == reports the destroyed egg
        // instance as null even though the reference is still held.
        Assert.Equal("MoshlingEgg(Clone)", redeemed.eggInstance.name);
        Assert.True(redeemed.eggInstance == null);
        Assert.Equal(1, hiddenEggs.HiddenEggsFoundAmount);
        Assert.False(hiddenEggs.DoEggSpotHaveHiddenEgg(Spot(views[0])));
        // The persisted HIDDEN_EGGS value is a comma-separated list of spot numbers, and the found
        // spot's number must be gone from it.
        Assert.DoesNotContain(((int)Spot(views[0])).ToString(), PersistanceSystem.GetValueFor(PersistanceKey.HIDDEN_EGGS).Split(','));
        // An egg that is not the last one of the day awards no monstars, and no EggsFoundBar is
        // left in the scene.
        Assert.Empty(_awards.events.OfType<AwardMonstarEvent>());
        Assert.Null(Object.FindObjectOfType<EggsFoundBar>());
        // The moshling only counts as unlocked after the special hatch has been watched.
        GameScene.WatchSpecialHatch();
        Assert.True(_gameModel.MoshlingLibrary.HasUnlockedMoshling(redeemed.moshlingID));

        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(views[1].transform.position));
        Engine.Run(10);
        PlayAnimations();
        Assert.Equal(2, _awards.events.OfType<MoshlingRedeemedEvent>().Count());
        Assert.Equal(2, hiddenEggs.HiddenEggsFoundAmount);
    }

    [Fact]
    public void AHiddenEggsDuplicateSwappedForAnItemIsRecordedAsTheLastMoshlingAwarded()
    {
        // The keep-duplicate popup is registered before the game starts. The player owns every
        // hatchable moshling, so whatever hatches is a duplicate.
        MoshlingsTests.RegisterKeepDuplicatePopup();
        StartGame(MoshlingsTests.ReturningPlayerWithEveryHatchableMoshling);
        int items = MoshlingsTests.Items(_gameModel);

        HiddenEggView view = SetUpMap(_gameModel.HiddenEggsModel)[0];
        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(view.transform.position));
        Engine.Run(10);
        PlayAnimations();
        int moshling = Assert.Single(_awards.events.OfType<MoshlingRedeemedEvent>()).moshlingID;
        // The popup may take up to 1200 frames to appear. Answering true swaps the duplicate for
        // an item, which is why the item count rises by one.
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<KeepDuplicatePopup>() != null, 1200));
        MoshlingsTests.AnswerKeepDuplicatePopup(true);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<SpecialMoshlingEggController>() == null, 200));

        Assert.Equal(items + 1, MoshlingsTests.Items(_gameModel));
        // The persisted value is the swapped moshling's ID, written as a string.
        Assert.Equal(moshling.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.PREVIOUS_MOSHLING_AWARED));
        Assert.False(_gameModel.HiddenEggsModel.IsEggCollectionLocked());
    }

    [Fact]
    public void TheLastEggOfTheDayAwardsMonstarsBeforeItIsCollected()
    {
        StartGame(() =>
        {
            // The callback runs before the GameModel is built and leaves only MAP_SPOT_3 holding
            // an egg, so the model counts 3 of the 4 spots as found. The date is set one day after
            // the server time.
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS, ((int)HiddenEggSpot.MAP_SPOT_3).ToString());
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS_DATE, DateTimeController.ServerTime.AddDays(1).ToString());
        });
        HiddenEggsModel hiddenEggs = _gameModel.HiddenEggsModel;
        Assert.Equal(3, hiddenEggs.HiddenEggsFoundAmount);
        // Only spot 3 keeps a view after SetUpMap, since the other three have no egg.
        HiddenEggView view = Assert.Single(SetUpMap(hiddenEggs));

        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(view.transform.position));
        Engine.Run(10);
        PlayAnimations();

        AwardMonstarEvent monstars = Assert.Single(_awards.events.OfType<AwardMonstarEvent>());
        Assert.Equal(75, monstars.amount);
        // The 75 monstars are awarded before the moshling is redeemed. The egg-hunt-completed
        // tutorial is requested, and the hidden egg list is saved as an empty string.
        Assert.True(_awards.events.IndexOf(monstars) < _awards.events.FindIndex(e => e is MoshlingRedeemedEvent));
        Assert.Contains(_awards.events.OfType<TutorialEvent>(), t => t.Request.TutorialID == "tutorial_monstars_egg_hunt_completed");
        Assert.Equal(4, hiddenEggs.HiddenEggsFoundAmount);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.HIDDEN_EGGS));
    }

    [Fact]
    public void EggHuntFromTheSanctuaryFoundByATapIsCelebratedAndAwardedAsTheDailyEgg()
    {
        // A fresh temp folder stands in for the server's minigame folder. The "jpg" file holds the
        // PNG bytes of a 4x3 texture, and a texture width of 4 later shows the copied file was the
        // one loaded.
        string files = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(files, "egghunt"));
        File.WriteAllBytes(Path.Combine(files, "egghunt", "BkgEggHunt11.jpg"), new Texture2D(4, 3).EncodeToPNG());
        GameHost.Server.MinigameFolder = files;
        RegisterEggControllerPrefabs();
        Engine.RegisterScene("EggHunt", BuildEggHuntScene);
        GameController game = GameScene.Start(GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // Without StartGame, only AwardEggEvent is listened for in this test.
        Singleton<EventManager>.Instance.AddListener(_awards, typeof(AwardEggEvent).ToString());

        GameObject.Find("EggHuntButton").GetComponent<Button>().onClick.Invoke();
        // The Sanctuary's button must start loading "EggHunt" within 40 frames.
        Assert.True(Engine.RunUntil(() => GameScene.Loading() == "EggHunt", 40));
        EggHuntMiniGameController hunt = GameScene.WaitForPlayArea<EggHuntMiniGameController>();
        EggModel egg = game.GameModel.EggInventory.potentialMoshlingEgg;
        Assert.True(File.Exists(Application.persistentDataPath + "/MiniGames/EggHunt/BkgEggHunt11.jpg"));
        Transform level = GameObject.Find("Canvas-Camera").transform.GetChild(0);
        Assert.Equal(4, level.GetComponentInChildren<RawImage>().texture.width);
        Transform locations = level.Find("EggLocations");
        // Of the five locations, only the fourth one (index 3) is active.
        Assert.Equal(new[] { false, false, false, true, false }, Enumerable.Range(0, 5).Select(i => locations.GetChild(i).gameObject.activeSelf));
        EggView eggView = (EggView)TreehouseScene.Field(level.GetComponent<EggHuntMinigame>(), "_eggView");
        Assert.Equal("Egg" + egg.eggColorIndex, eggView.Body.GetComponent<SpriteRenderer>().sprite.name);
        Vector3 eggOnScreen = Camera.main.WorldToScreenPoint(eggView.transform.position);
        // The egg sits at the centre of location 3. Its anchors span x from 0.1 + 3*0.175 = 0.625
        // to 0.2 + 3*0.175 = 0.725, and y from 0.2 to 0.4, so the centre is (0.675, 0.3) of the
        // screen.
        Assert.True(((Vector2)eggOnScreen - new Vector2(0.675f * Screen.width, 0.3f * Screen.height)).magnitude < 0.1f);

        // A tap while the tutorial is up leaves the egg in place. After Go, a tap 80 pixels to the
        // right still misses, and only a tap on the egg hides it and persists EGG_HUNT_COMPLETED
        // as "True".
        InventoryScene.TapAt(eggOnScreen);
        Assert.True(eggView.gameObject.activeSelf);
        GameObject.Find("Go").GetComponent<Button>().onClick.Invoke();
        InventoryScene.TapAt(eggOnScreen + new Vector3(80, 0));
        Assert.True(eggView.gameObject.activeSelf);
        InventoryScene.TapAt(eggOnScreen);
        Assert.False(eggView.gameObject.activeSelf);
        Assert.Equal("True", PersistanceSystem.GetValueFor(PersistanceKey.EGG_HUNT_COMPLETED));

        Engine.Run(15);
        PlayAnimations();
        // The egg is awarded as a random egg and becomes the daily egg, keeping the hunt egg's
        // colour.
        Assert.True(Assert.Single(_awards.events.OfType<AwardEggEvent>()).isRandom);
        Assert.Equal(egg.eggColorIndex, game.GameModel.EggInventory.dailyEgg.eggColorIndex);
        Assert.NotNull(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>());
        // Unity's == reports the destroyed hunt controller as null once the game is back in the
        // Sanctuary. No MinigameSettingsView is left under CanvasConstantRatio, not even an
        // inactive one.
        Assert.True(hunt == null);
        Assert.Empty(GameObject.Find("CanvasConstantRatio").GetComponentsInChildren<MinigameSettingsView>(true));
    }

    private void StartGame(System.Action earlierToday = null)
    {
        // The bootstrap, scene registration and prefabs come first. The earlierToday callback then
        // writes persisted state before the GameModel is constructed, so the model starts from
        // that state.
        GameHost.BootstrapBehindTheLicence();
        GameScene.Register();
        RegisterEggControllerPrefabs();
        if (earlierToday != null) earlierToday();
        _gameModel = new GameModel();
        Singleton<EventManager>.Instance.AddListener(new MoshlingRedeemedEventListener(_gameModel), typeof(MoshlingRedeemedEvent).ToString());
        bool loaded = false;
        // The egg controller and egg hunt bundles must finish loading within 200 frames, otherwise
        // the assert fails the test.
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES,
            new List<string> { "shared_eggcontroller", "shared_egghunt" }, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 200));
        // The listener is registered under each event type's name, except TutorialEvent, which is
        // registered under TutorialEvent.NAME.
        foreach (System.Type award in new[] { typeof(MoshlingRedeemedEvent), typeof(AwardMonstarEvent), typeof(AwardEggEvent), typeof(TutorialEvent) })
            Singleton<EventManager>.Instance.AddListener(_awards, award == typeof(TutorialEvent) ? TutorialEvent.NAME : award.ToString());
    }

    private static HiddenEggSpot Spot(HiddenEggView view)
    {
        // A view's object name must be a HiddenEggSpot member name; Enum.Parse throws for any
        // other name.
        return (HiddenEggSpot)System.Enum.Parse(typeof(HiddenEggSpot), view.name);
    }

    /// <summary>The map's hidden egg views, set up as MapPlayAreaController does; the views of spots without an egg go.</summary>
    private static HiddenEggView[] SetUpMap(HiddenEggsModel hiddenEggs)
    {
        Engine.RegisterScene("Map", BuildMapScene);
        SceneManager.LoadScene("Map");
        Canvas canvas = GameObject.Find("PopUpCanvas").GetComponent<Canvas>();
        // Each view is given the model and the PopUpCanvas. One engine step then lets the views at
        // spots without an egg go before the survivors are collected.
        foreach (HiddenEggView view in Object.FindObjectsOfType<HiddenEggView>()) view.Setup(hiddenEggs, canvas);
        Engine.Step();
        return Object.FindObjectsOfType<HiddenEggView>();
    }

    private static void PlayAnimations()
    {
        GameScene.PlayAnimations(ClipEvents, 10);
    }

    private static void BuildMapScene()
    {
        GameObject camera = Root("Main Camera");
        // The MainCamera tag makes this the camera that Camera.main returns for
        // WorldToScreenPoint.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject canvas = Root("PopUpCanvas", true);
        canvas.AddComponent<Canvas>();
        GameObject map = Root("Map");
        for (int i = 0; i < MapSpots.Length; i++) MapScene.HiddenEgg(map, MapSpots[i]).transform.position = new Vector3(i * 2f - 3f, -2f, 0f);
        Activate(camera, canvas, map);
    }

    private static void BuildEggHuntScene()
    {
        GameObject canvas = Root("Canvas-Camera", true);
        canvas.AddComponent<Canvas>();
        EggHuntCelebration celebration = GameScene.Celebration(canvas);
        GameObject ui = Root("EggHunt", true);
        ui.AddComponent<Canvas>();
        // The celebration is made under "Canvas-Camera" and handed to EggGameParts, so the parts
        // do not make their own under the ui.
        EggGameParts(ui.AddComponent<EggHuntMiniGameController>(), ui, celebration);
        Activate(canvas, ui);
    }

    /// <summary>What an egg game's controller shows around its game (egg hunt, egg slide): the tutorial with its Go
    /// button, the back button, the fade, the celebration of the egg found (made under the ui unless given), the music.</summary>
    internal static void EggGameParts(AbstractMinigameInterface controller, GameObject ui, EggHuntCelebration celebration = null)
    {
        GameObject tutorial = Child(ui, "Tutorial");
        Set(controller, "_tutorialGroup", tutorial);
        Set(controller, "_goButton", Add<Button>(tutorial, "Go"));
        Set(controller, "_backButton", Add<Button>(ui, "Back"));
        Image fade = Add<Image>(ui, "Fade");
        // The fade overlay starts inactive.
        fade.gameObject.SetActive(false);
        Set(controller, "_fadeOverlay", fade);
        Set(controller, "_celebration", celebration ?? GameScene.Celebration(ui));
        Set(controller, "_bgmSound", new AudioClip { name = "bgm" });
    }

    private static void RegisterEggControllerPrefabs()
    {
        GameScene.RegisterEggPrefab();
        GameScene.RegisterSpecialEggController();
        MapScene.RegisterEggsFoundBar();
        // Location i spans x from 0.1 + 0.175i to 0.2 + 0.175i at a height of 0.2 to 0.4, so the
        // five locations sit side by side across the screen.
        Prefab("shared_egghunt", "BkgEggHunt11", prefab =>
        {
            EggHuntMinigame hunt = prefab.AddComponent<EggHuntMinigame>();
            GameObject locations = Child(prefab, "EggLocations");
            for (int i = 0; i < 5; i++)
            {
                Image location = Add<Image>(locations, "Location" + i);
                location.rectTransform.anchorMin = new Vector2(0.1f + i * 0.175f, 0.2f);
                location.rectTransform.anchorMax = new Vector2(0.2f + i * 0.175f, 0.4f);
            }
            Set(hunt, "_eggLocations", locations);
            RawImageFromFile background = Add<RawImageFromFile>(prefab, "Background");
            // The RawImage sits on the same object as RawImageFromFile, which shows the loaded
            // background through it.
            Set(background, "_rawImage", background.gameObject.AddComponent<RawImage>());
            Set(hunt, "_rawImageFromFile", background);
        });
    }
}
