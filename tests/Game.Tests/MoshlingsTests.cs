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

/// <summary>
/// xUnit builds a new instance for each test, so the constructor gives every test a fresh game and
/// Dispose undoes the server clock and mail folder changes a test made. Scenes are built in code by
/// the Build methods and registered with the Engine before the game starts, so a test must register
/// every scene it will load before calling GameScene.Start.
/// </summary>
public class MoshlingsTests : System.IDisposable
{
    // The animation clips: a trigger plays a clip whose events the AnimationEventReciever beside the animator gets.
    private static readonly Dictionary<string, string[]> ClipEvents = new Dictionary<string, string[]>
    {
        { "SuckerDown", new[] { "SuckerLowered" } }, { "Sucked", new[] { "SuckUpEgg" } }, { "SuckerUp", new[] { "SuckerUp" } },
        { "SuckerSpitOut", new[] { "DropL", "DropC", "DropR" } }, { "Dropped", new[] { "EggLand" } }, { "Hatch", new[] { "HatchComplete" } },
        { "SuckMoshling", new[] { "SuckUpMoshling" } }, { "SprayPaint", new[] { "SwitchMoshling" } },
        { "PlayHatch", new[] { "FlashWhite", "HideEgg", "HatchComplete" } }, { "FlyToZoo", new[] { "GoToDoor" } },
        { "SuckUpEgg", new[] { "Complete" } }, { "DropEgg", new[] { "Complete" } }, { "HatchComplete", new[] { "Complete" } }
    };

    /// <summary>
    /// Runs before every test, because each test gets its own instance.
    /// </summary>
    public MoshlingsTests()
    {
        // Every test starts from a fresh game, so no persisted egg, moshling or favourite leaks
        // from one test into the next.
        GameHost.FreshStart();
    }

    /// <summary>
    /// Instance field initializers run before the constructor body, so this reads the server's mail
    /// folder before FreshStart. It yields null when there is no server yet.
    /// </summary>
    private readonly string _mailFolder = GameHost.Server == null ? null : GameHost.Server.MailFolder;

    /// <summary>
    /// Runs after each test. It assumes GameHost.Server exists by then, which holds once the
    /// constructor's FreshStart has run.
    /// </summary>
    public void Dispose()
    {
        // Drops any clock override, such as the one-day jump in the egg test, so later tests see
        // the real server time again.
        GameHost.Server.Time = null;
        // Puts back the mail folder captured at construction, undoing any change a test made to
        // it.
        GameHost.Server.MailFolder = _mailFolder;
    }

    /// <summary>
    /// Drives the animators for the given number of frames, with the default of 10. Clip events
    /// come from ClipEvents, so the flows under test advance as they would when the real clips
    /// play.
    /// </summary>
    private static void PlayAnimations(int frames = 10)
    {
        GameScene.PlayAnimations(ClipEvents, frames);
    }

    /// <summary>
    /// World positions are turned into screen positions through the main camera before the tap. A
    /// tap therefore lands wherever the object is drawn, and the objects the test taps need
    /// colliders or hit areas there.
    /// </summary>
    private static void TapAt(Vector3 worldPosition)
    {
        // The tap goes through InventoryScene's helper, which feeds the engine's input rather than
        // calling the tapped component directly.
        InventoryScene.TapAt(Camera.main.WorldToScreenPoint(worldPosition));
    }

    /// <summary>
    /// The clip carries only a name. That is enough to fill a scene's audio fields and tell the
    /// clips apart.
    /// </summary>
    private static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    // The new user intro

    [Fact]
    public void NewUserChoosesEggsHatchesThemPicksColoursAndNamesAMoshlingThatBecomesTheAdoptedFavourite()
    {
        // The intro scene is registered before Start because the game loads it for a new user as
        // soon as it starts.
        Engine.RegisterScene("Introduction", BuildIntroductionScene);
        // Four colour bundles are served for each of types 1 to 30, 120 in all, named like
        // custom5-3. This lets the game fetch the bundle for any type and colour in that range.
        for (int type = 1; type <= 30; type++)
            for (int colour = 1; colour <= 4; colour++) GameScene.ServeMoshlingBundle(string.Format("custom{0}-{1}", type, colour));
        GameController game = GameScene.Start();
        MoshlingLibrary library = game.GameModel.MoshlingLibrary;
        // The first three adoptable types are read before the intro runs. The centre egg later
        // hatches offered[1], and the assertions below check against that element.
        List<int> offered = library.MoshlingGenerator.adoptableMoshlings.Take(3).ToList();
        // The intro controller is looked up as the play area, then the selection screen is
        // awaited. It sits inactive under Screens until the intro shows it.
        NewUserIntroductionController intro = GameScene.WaitForPlayArea<NewUserIntroductionController>();
        EggSelectionView selection = intro.GetComponentInChildren<EggSelectionView>(true);
        // RunUntil returns false if the condition is still unmet after the frame budget, here 400
        // frames, which fails the assertion.
        Assert.True(Engine.RunUntil(() => selection.gameObject.activeInHierarchy, 400));
        // Fifty further frames let the selection screen settle before the taps.
        Engine.Run(50);

        // Three of the four eggs built in BuildEggSelection are tapped, at their world positions.
        // Each egg has a CircleCollider2D, so the taps hit them.
        foreach (EggSelectionEgg egg in selection.GetComponentsInChildren<EggSelectionEgg>().Take(3)) TapAt(egg.transform.position);
        // 120 frames of clip events carry the sucker through lowering, sucking up each chosen egg
        // and rising.
        PlayAnimations(120);
        // includeInactive is true because the hatching screen is still hidden when it is looked
        // up.
        EggHatchingView hatching = intro.GetComponentInChildren<EggHatchingView>(true);
        Assert.True(Engine.RunUntil(() => hatching.gameObject.activeInHierarchy, 400));
        PlayAnimations();

        // Each of the three hatch controllers gets one tap at its position.
        foreach (IntroEggHatchController egg in hatching.GetComponentsInChildren<IntroEggHatchController>()) TapAt(egg.transform.position);
        PlayAnimations(20);
        // The CentreMoshling button is invoked directly rather than tapped. This picks the middle
        // moshling, which the assertions tie to offered[1].
        hatching.transform.Find("CentreMoshling").GetComponent<Button>().onClick.Invoke();
        // Eighty frames let the chosen moshling be sucked up and carried to the colouring screen.
        PlayAnimations(80);
        MoshlingColouringView colouring = intro.GetComponentInChildren<MoshlingColouringView>(true);
        Assert.True(Engine.RunUntil(() => colouring.gameObject.activeInHierarchy, 400));
        PlayAnimations();

        // Colour buttons count from 0 while filename colours count from 1. Colour2 therefore gives
        // the filename suffix -3 checked below: index 2 plus one is 3.
        colouring.transform.Find("ColouringUI/Colour2").GetComponent<Button>().onClick.Invoke();
        PlayAnimations();
        // The first Confirm accepts the colour and opens the naming panel. Forty frames let it
        // appear before the field is read.
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Engine.Run(40);
        InputField name = colouring.GetComponentInChildren<InputField>();
        // Poopsy is a name the game rejects. The error object must be active right after the
        // click.
        name.text = "Poopsy";
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Assert.True(colouring.transform.Find("EnterName/Error").gameObject.activeSelf);
        // After 30 frames the rejected name is cleared from the field, and nothing has been
        // adopted yet.
        Engine.Run(30);
        Assert.Equal("", name.text);
        Assert.Null(library.GetAdoptedMoshling());
        // A valid name is entered next. The test then waits until both an adopted moshling and a
        // favourite exist.
        name.text = "Bubbles";
        colouring.transform.Find("ColouringUI/Confirm").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => library.GetAdoptedMoshling() != null && library.favouriteMoshling != null, 400));

        // The adopted moshling's info is cast to CustomMoshlingInfo, because the intro creates a
        // custom moshling rather than a library one.
        CustomMoshlingInfo adopted = (CustomMoshlingInfo)library.GetAdoptedMoshling().moshlingInfo;
        Assert.Equal("Bubbles", adopted.moshlingName);
        Assert.Equal(offered[1], adopted.customType);
        // With offered[1] as 7, for example, the expected filename is custom7-3.
        Assert.Equal(string.Format("custom{0}-3", offered[1]), adopted.filename);
        Assert.True(library.GetAdoptedMoshling().Obtained);
        // The same object must be both the adopted moshling and the favourite, not two equal
        // copies.
        Assert.Same(library.GetAdoptedMoshling(), library.favouriteMoshling);
        // The favourite is persisted as CUSTOM_MOSHLING_START_INDEX in text. This shows the first
        // custom moshling takes that index.
        Assert.Equal(MoshlingLibrary.CUSTOM_MOSHLING_START_INDEX.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.FAVOURITE_MOSHLING));
        // The code length matches the server's CustomCodeLength, so the code came back from
        // GameServer.
        Assert.Equal(GameServer.CustomCodeLength, adopted.code.Length);
    }

    // Eggs

    [Fact]
    public void AnEggWonIsHatchedTheNextDayIntoAMoshlingAddedToTheCollection()
    {
        // Egg prefabs and the collection scene are registered up front. The hatch needs the first
        // and the later collection visit needs the second.
        RegisterEggPrefabs();
        RegisterCollectionScene();
        // The game starts for a returning player, so it goes straight to the sanctuary and skips
        // the intro.
        GameModel model = GameScene.Start(GameScene.ReturningPlayer).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // Firing AwardEggEvent on the EventManager grants the daily egg. The sanctuary is then
        // awaited again.
        Singleton<EventManager>.Instance.TriggerEvent(new AwardEggEvent());
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        Assert.True(model.EggInventory.HasDailyEgg);
        // An egg won today is not ready to hatch.
        Assert.False(model.EggInventory.DailyEggIsReadyToHatch());

        // The server clock is set one day past the current server time. DateTimeController.Refresh
        // only counts once its callback has run.
        GameHost.Server.Time = DateTimeController.ServerTime.AddDays(1);
        bool refreshed = false;
        DateTimeController.Refresh(() => refreshed = true);
        Engine.RunUntil(() => refreshed, 400);
        // The sanctuary is loaded again, so it is built against the moved clock and offers the egg
        // as ready.
        SanctuaryPlayAreaController sanctuary = GameScene.LoadPlayArea<SanctuaryPlayAreaController>("Sanctuary");
        // The obtained count is taken before hatching, so it can be compared by exactly one
        // afterwards.
        int obtained = model.MoshlingLibrary.GetMoshlingsObtainedAmount();
        HatchTheDailyEgg(sanctuary);

        // Each pass plays one frame of animation and then checks the result. newlyUnlockedMoshling
        // stays -1 until the hatch has picked a moshling, and the wait allows up to 1200 frames.
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return model.MoshlingLibrary.newlyUnlockedMoshling != -1; }, 1200));
        MoshlingInfo hatched = model.MoshlingLibrary.GetMoshlingInfo(model.MoshlingLibrary.newlyUnlockedMoshling);
        Assert.True(model.MoshlingLibrary.HasUnlockedMoshling(hatched.moshlingID));
        Assert.Equal(obtained + 1, model.MoshlingLibrary.GetMoshlingsObtainedAmount());
        Assert.False(model.EggInventory.HasDailyEgg);
        // Once the egg hatches, the persisted egg inventory becomes the empty string.
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.EGG_INVENTORY));

        // Monstars are read before the collection visit, so the award for the new moshling can be
        // measured.
        int monstars = model.MonstarModel.monstars;
        // The collection is opened with Sanctuary as the scene to return to.
        MoshlingCollectionView collection = GameScene.LoadPlayArea<MoshlingCollectionPlayAreaController>("MoshlingCollection", null, "Sanctuary")
            .GetComponentInChildren<MoshlingCollectionView>();
        // Entries sit under ScrollGroup/Sets/<set name>/<filename>, so the path is built from the
        // hatched moshling's own info.
        Transform entry = collection.transform.Find("ScrollGroup/Sets/" + hatched.setName + "/" + hatched.filename);
        // Before its unlock animation the new entry's image is tinted, not white.
        Assert.NotEqual(Color.white, entry.Find("Moshling").GetComponent<Image>().color);
        // Twenty frames into the visit, scrolling is off while the entry's animator runs.
        Engine.Run(20);
        ScrollRect scroll = collection.GetComponentInChildren<ScrollRect>();
        Assert.False(scroll.enabled);
        Assert.True(entry.GetComponent<Animator>().enabled);
        // The complete event is raised on the entry's receiver by hand, in lower case, instead of
        // through ClipEvents. Only then does the image turn white, the code location hide and
        // THEEGG's monstars get added.
        entry.GetComponent<AnimationEventReciever>().OnAnimationEvent("complete");
        Assert.Equal(Color.white, entry.Find("Moshling").GetComponent<Image>().color);
        Assert.False(entry.Find("CodeLocation").gameObject.activeSelf);
        Assert.Equal(monstars + (int)MonstarAwards.THEEGG, model.MonstarModel.monstars);
    }

    /// <summary>
    /// The theory runs twice: swap false keeps the duplicate, and swap true trades it for an item.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ADuplicateHatchedIsKeptInTheZooOrSwappedForAnItem(bool swap)
    {
        RegisterEggPrefabs();
        // The setup lambda persists a ready egg and then a returning player who owns every
        // hatchable moshling, so whatever the egg hatches is a duplicate.
        GameModel model = GameScene.Start(() =>
        {
            ReadyDailyEgg();
            ReturningPlayerWithEveryHatchableMoshling();
        }).GameModel;
        SanctuaryPlayAreaController sanctuary = GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // Both counts are taken before the hatch, so the two branches can be compared against
        // them.
        int obtained = model.MoshlingLibrary.GetMoshlingsObtainedAmount();
        int items = Items(model);
        HatchTheDailyEgg(sanctuary);

        // Animations play one frame at a time until a KeepDuplicatePopup exists, allowing up to
        // 1200 frames.
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return Object.FindObjectOfType<KeepDuplicatePopup>() != null; }, 1200));
        AnswerKeepDuplicatePopup(swap);
        // includeInactive is true, and the reveal object is kept so its deactivation can be
        // awaited as the end of the hatch.
        GameObject reveal = sanctuary.GetComponentInChildren<MoshlingHatchAnimation>(true).gameObject;
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return !reveal.activeSelf; }, 600));

        Assert.False(model.EggInventory.HasDailyEgg);
        // Keeping the duplicate adds one to the obtained count with no new items. Swapping leaves
        // the count unchanged and adds one item. For example, starting from 40 obtained and 3
        // items, keep gives 41 and 3, and swap gives 40 and 4.
        Assert.Equal(swap ? obtained : obtained + 1, model.MoshlingLibrary.GetMoshlingsObtainedAmount());
        Assert.Equal(swap ? items + 1 : items, Items(model));
    }

    [Fact]
    public void TappingTheReadyDailyEggShowsTheSanctuarysKeepTappingTutorial()
    {
        RegisterEggPrefabs();
        // The setup persists a ready egg before marking the player as returning.
        GameScene.Start(() => { ReadyDailyEgg(); GameScene.ReturningPlayer(); });
        // A single tap on the sanctuary's egg is enough.
        TapAt(GameScene.WaitForPlayArea<SanctuaryPlayAreaController>().GetComponentInChildren<EggHatchController>().transform.position);
        // Any Text named MessageText with this exact wording counts, wherever it sits in the
        // scene. The test waits up to 200 frames for it.
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<Text>().Any(t => t.name == "MessageText" && t.text == "Keep tapping to crack the egg open!"), 200));
    }

    /// <summary>
    /// Persists one moshling egg dated a day before now in UTC, written as EggModel save data under
    /// the egg inventory key. This puts it in the state the egg test reaches after moving the clock
    /// a day.
    /// </summary>
    private static void ReadyDailyEgg()
    {
        // The data goes straight to persisted storage, so it only takes effect for a game started
        // afterwards, as in the Start setup lambdas.
        PersistanceSystem.PersistData(PersistanceKey.EGG_INVENTORY,
            new EggModel(System.DateTime.UtcNow.AddDays(-1), EggInventory.MOSHLING_EGG_SPRITE_PATH, 0, ItemType.MOSHLING).SerializeSaveData());
    }

    /// <summary>
    /// Totals item quantities across every type except MOSHLING, using ItemQuantity rather than
    /// list length. For example, items with quantities 1 and 3 give 4.
    /// </summary>
    internal static int Items(GameModel model)
    {
        return model.InventoryModel.items.Where(type => type.Key != ItemType.MOSHLING)
            .Sum(type => type.Value.Sum(item => model.InventoryModel.ItemQuantity(item)));
    }

    /// <summary>
    /// Taps the sanctuary's egg 21 times at its position without playing animations in between.
    /// Callers then drive frames until the hatch result appears.
    /// </summary>
    private static void HatchTheDailyEgg(SanctuaryPlayAreaController sanctuary)
    {
        EggHatchController egg = sanctuary.GetComponentInChildren<EggHatchController>();
        for (int tap = 0; tap < 21; tap++) TapAt(egg.transform.position);
    }

    /// <summary>The duplicate popup on screen answered: the moshling kept, or swapped for the item it then shows.</summary>
    internal static void AnswerKeepDuplicatePopup(bool swap)
    {
        // Assumes exactly one popup is open. FindObjectOfType returns the first it finds.
        KeepDuplicatePopup popup = Object.FindObjectOfType<KeepDuplicatePopup>();
        // The child paths match the names RegisterKeepDuplicatePopup gives the buttons: field
        // names without the leading underscore, under Choice.
        popup.transform.Find(swap ? "Choice/swapButton" : "Choice/keepButton").GetComponent<Button>().onClick.Invoke();
        if (swap)
        {
            // A swap first shows the Swap panel with its reward. The wait for the panel takes up
            // to 200 frames, then 20 more frames pass before OK is pressed.
            Engine.RunUntil(() => popup.transform.Find("Swap").gameObject.activeSelf, 200);
            Engine.Run(20);
            popup.transform.Find("Swap/okButton").GetComponent<Button>().onClick.Invoke();
        }
    }

    /// <summary>
    /// Both the egg prefab and the duplicate popup are needed for any test that hatches a daily
    /// egg.
    /// </summary>
    private static void RegisterEggPrefabs()
    {
        // The egg prefab comes from GameScene, while the duplicate popup is built here.
        GameScene.RegisterEggPrefab();
        RegisterKeepDuplicatePopup();
    }

    /// <summary>shared_eggcontroller's KeepDuplicatePopup: keep, send or swap a moshling already owned.</summary>
    internal static void RegisterKeepDuplicatePopup()
    {
        // The builder runs when the game asks shared_eggcontroller for the prefab. Each Set names
        // a field of the popup and the object to place in it, so the strings must match the
        // component's field names.
        Prefab("shared_eggcontroller", "KeepDuplicatePopup", prefab =>
        {
            // A RectTransform is added first, before the popup component and the Canvas.
            prefab.AddComponent<RectTransform>();
            KeepDuplicatePopup popup = prefab.AddComponent<KeepDuplicatePopup>();
            Set(popup, "_canvas", prefab.AddComponent<Canvas>());
            GameObject choice = Child(prefab, "Choice");
            Set(popup, "_choicePopUp", choice);
            Set(popup, "_moshlingName", Add<Text>(choice, "Name"));
            Set(popup, "_moshlingThumbnail", Add<Image>(choice, "Thumbnail"));
            // The button names are the field names without their underscore: keepButton,
            // sendButton and swapButton, all under Choice.
            foreach (string button in new[] { "_keepButton", "_sendButton", "_swapButton" }) Set(popup, button, Add<Button>(choice, button.TrimStart('_')));
            // Swap is a sibling of Choice, holding the OK button and the reward's name and
            // thumbnail shown after a swap.
            GameObject swap = Child(prefab, "Swap");
            Set(popup, "_swapPopUp", swap);
            Set(popup, "_smoke", Child(prefab, "Smoke"));
            Set(popup, "_okButton", Add<Button>(swap, "okButton"));
            Set(popup, "_rewardName", Add<Text>(swap, "RewardName"));
            Set(popup, "_rewardThumbnail", Add<Image>(swap, "RewardThumbnail"));
        });
    }

    // The moshling collection

    [Fact]
    public void TheCollectionListsTheLibrarysSetsAndItsInfoPopupMakesAMoshlingTheFavourite()
    {
        RegisterCollectionScene();
        // The player owns moshling 2, which the info popup later shows as CUTIE PIE and makes the
        // favourite.
        GameModel model = GameScene.Start(() => ReturningPlayerWith(2)).GameModel;
        MoshlingLibrary library = model.MoshlingLibrary;
        SanctuaryPlayAreaController sanctuary = GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // The zoo is opened through the sanctuary's ZooButton, not loaded directly, so the real
        // navigation is exercised.
        sanctuary.transform.Find("UI/ZooButton").GetComponent<Button>().onClick.Invoke();
        MoshlingCollectionView view = GameScene.WaitForPlayArea<MoshlingCollectionPlayAreaController>().GetComponentInChildren<MoshlingCollectionView>();

        Transform sets = view.transform.Find("ScrollGroup/Sets");
        // Friendlies must come first and the other sets follow in ordinal order. Ordinal order
        // puts uppercase before lowercase, so Zoo would precede apple.
        List<string> setNames = library.MoshlingSets.Keys.Where(set => set != "Friendlies").OrderBy(set => set, System.StringComparer.Ordinal).ToList();
        // Comparing the children of Sets checks both which sets are shown and their order.
        Assert.Equal(new[] { "Friendlies" }.Concat(setNames), sets.Cast<Transform>().Select(set => set.name));
        // Each non-Friendlies moshling in the library is checked. A super moshling must show
        // NotFound; any other must be white exactly when obtained.
        foreach (MoshlingModel moshling in library.MoshlingDictionary.Values.Where(m => m.moshlingInfo.setName != "Friendlies"))
        {
            // Single fails if an entry name is missing from the set or repeated in it.
            MoshlingCollectionAbstractView entry = sets.Find(moshling.moshlingInfo.setName).GetComponentsInChildren<MoshlingCollectionAbstractView>(true)
                .Single(e => e.name == moshling.moshlingInfo.filename);
            if (moshling.moshlingInfo.isSuperMoshling) Assert.True(entry.transform.Find("NotFound").gameObject.activeSelf);
            else Assert.Equal(moshling.Obtained, entry.transform.Find("Moshling").GetComponent<Image>().color == Color.white);
        }
        // The count label shows the library's obtained amount as plain text.
        Assert.Equal(library.GetMoshlingsObtainedAmount().ToString(), view.transform.Find("Count").GetComponent<Text>().text);

        MoshlingCollectionAbstractView cutiePie = sets.Find("Fluffies/cutiepie").GetComponent<MoshlingCollectionAbstractView>();
        // Pressing MoreInfo opens the view's info popup for that entry.
        cutiePie.transform.Find("MoreInfo").GetComponent<Button>().onClick.Invoke();
        Transform popup = view.moshlingCollectionInfoPopup.transform;
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("CUTIE PIE", popup.Find("Name").GetComponent<Text>().text);
        // The number label shows #2 for moshling 2.
        Assert.Equal("#2", popup.Find("moshlingNumberText").GetComponent<Text>().text);
        // Favourite only opens the ChangeFavourite prompt. The favourite changes after Confirm.
        popup.Find("Favourite").GetComponent<Button>().onClick.Invoke();
        popup.Find("ChangeFavourite/Confirm").GetComponent<Button>().onClick.Invoke();
        // Favouriting is checked in memory, in persisted data as "2", and on the entries' badges,
        // where the badge moves from flumpy to cutiepie.
        Assert.Same(library.GetMoshlingModel(2), library.favouriteMoshling);
        Assert.Equal("2", PersistanceSystem.GetValueFor(PersistanceKey.FAVOURITE_MOSHLING));
        Assert.True(cutiePie.transform.Find("Favourite").gameObject.activeSelf);
        Assert.False(sets.Find("Fluffies/flumpy/Favourite").gameObject.activeSelf);
    }

    /// <summary>A player past the intro who already has every moshling an egg can hatch: an egg hatches a duplicate.</summary>
    internal static void ReturningPlayerWithEveryHatchableMoshling()
    {
        // Reads the moshlings config from the asset bundle library and collects the ids listed
        // under eggs, tv-codes and book-codes, in that order. The whole list is then unlocked for
        // the player.
        SimpleJSON.JSONNode config = SimpleJSON.JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("moshlings"));
        List<int> hatchable = new List<int>();
        foreach (string source in new[] { "eggs", "tv-codes", "book-codes" })
            foreach (SimpleJSON.JSONNode id in config[source].AsArray) hatchable.Add(id.AsInt);
        ReturningPlayerWith(hatchable.ToArray());
    }

    /// <summary>A player past the intro (GameScene.ReturningPlayer) who also has the given moshlings.</summary>
    private static void ReturningPlayerWith(params int[] moshlings)
    {
        // Marks the player as returning first. The unlocks then go through a separate GameModel
        // that is not the game under test.
        GameScene.ReturningPlayer();
        GameModel model = new GameModel();
        // The third argument is false for every unlock.
        foreach (int moshling in moshlings) model.MoshlingLibrary.UnlockNewMoshling(moshling, model, false);
        // The host is restarted and all data reloaded afterwards, so the game started next reads
        // these unlocks back from persisted data.
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
    }

    // Jobs 7 and 40: a super moshling's egg found and hatched in the Bumbletron

    [Fact]
    public void ACompletedSetFindsItsSuperMoshlingsEggWhichTheBumbletronCleansAndHatchesOnAFreeSpoon()
    {
        // Registers the collection and Bumbletron scenes, the video file and the mail feed before
        // the game starts.
        SetUpBumbletron();
        // Owning 5, 6, 7 and 8 is what makes super moshling 9's egg appear, uncleaned and
        // unhatched, for supersnoodle in Puppies.
        GameModel model = GameScene.Start(() => ReturningPlayerWith(5, 6, 7, 8)).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        MoshlingCollectionView collection = GameScene.LoadPlayArea<MoshlingCollectionPlayAreaController>("MoshlingCollection", null, "Sanctuary")
            .GetComponentInChildren<MoshlingCollectionView>();
        SuperMoshlingEggModel egg = model.EggInventory.GetSuperMoshlingEgg(9);
        Assert.False(egg.isCleaned || egg.isHatched);
        Transform superSnoodle = collection.transform.Find("ScrollGroup/Sets/Puppies/supersnoodle");
        Assert.True(superSnoodle.Find("Eggs/UncleanedEgg").gameObject.activeSelf);

        // The entry's EggButton takes an uncleaned egg to the Bumbletron scene, which
        // GameScene.Loading reports while it loads.
        superSnoodle.Find("EggButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return GameScene.Loading() == "Bumbletron"; }, 200));
        BumbletronPlayAreaController bumbletron = GameScene.WaitForPlayArea<BumbletronPlayAreaController>();
        // Entering the Bumbletron cleans the egg and, the first time, grants one spoon and unlocks
        // BumbletronFreeSpoon.
        Assert.True(Engine.RunUntil(() => egg.isCleaned, 400));
        Assert.Equal(1, model.CurrencyModelSpoons.totalCurrency);
        Assert.True(model.LockedContentManager.IsUnlocked(LockedContentType.BumbletronFreeSpoon));

        SuperMoshlingEggHatchController hatch = bumbletron.GetComponentInChildren<SuperMoshlingEggHatchController>();
        // Ten taps exceed the eight set as _tapsToCrack in BuildBumbletronScene, so the egg cracks
        // within the loop.
        for (int tap = 0; tap < 10; tap++) TapAt(hatch.transform.position);
        Assert.True(model.MoshlingLibrary.HasUnlockedMoshling(9));
        Assert.True(egg.isHatched);
        // The persisted super egg reads id, cleaned, hatched. Egg 9 cleaned and hatched gives
        // 9#True#True; cleaned only gives 9#True#False, as in the next test.
        Assert.Equal("9#True#True", PersistanceSystem.GetValueFor(PersistanceKey.SUPER_MOSHLING_EGGS));
        // Hatching spends the spoon, leaving 0.
        Assert.Equal(0, model.CurrencyModelSpoons.totalCurrency);

        // After the hatch animations the game loads the collection again by itself.
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return GameScene.Loading() == "MoshlingCollection"; }, 1200));
        collection = GameScene.WaitForPlayArea<MoshlingCollectionPlayAreaController>().GetComponentInChildren<MoshlingCollectionView>();
        PlayAnimations();
        // The supersnoodle entry now shows its Moshling image instead of an egg.
        Assert.True(collection.transform.Find("ScrollGroup/Sets/Puppies/supersnoodle/Moshling").gameObject.activeSelf);
    }

    [Fact]
    public void AnEggLeftCleanedInTheBumbletronWaitsForAGoldenSpoonOnceTheFreeOneIsSpent()
    {
        SetUpBumbletron();
        GameModel model = GameScene.Start(() =>
        {
            ReturningPlayerWith(5, 6, 7, 8);
            // Unlocking BumbletronFreeSpoon in the setup marks the free spoon as already used.
            // Cleaning then grants nothing and the spoon count stays 0.
            new GameModel().LockedContentManager.UnlockContent(LockedContentType.BumbletronFreeSpoon);
        }).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        // Find runs on the controller's transform, which is the same root object the view sits on,
        // so the collection paths match.
        Transform superSnoodle = GameScene.LoadPlayArea<MoshlingCollectionPlayAreaController>("MoshlingCollection", null, "Sanctuary")
            .transform.Find("ScrollGroup/Sets/Puppies/supersnoodle");
        superSnoodle.Find("EggButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => { PlayAnimations(1); return GameScene.Loading() == "Bumbletron"; }, 200));
        BumbletronPlayAreaController bumbletron = GameScene.WaitForPlayArea<BumbletronPlayAreaController>();
        Assert.True(Engine.RunUntil(() => model.EggInventory.GetSuperMoshlingEgg(9).isCleaned, 400));
        Assert.Equal(0, model.CurrencyModelSpoons.totalCurrency);

        // Leaving through Exit returns to the collection with the egg still cleaned but unhatched.
        bumbletron.transform.Find("UI/Exit").GetComponent<Button>().onClick.Invoke();
        superSnoodle = GameScene.WaitForPlayArea<MoshlingCollectionPlayAreaController>().transform.Find("ScrollGroup/Sets/Puppies/supersnoodle");
        PlayAnimations();
        Assert.True(superSnoodle.Find("Eggs/CleanedEgg").gameObject.activeSelf);
        Assert.Equal("9#True#False", PersistanceSystem.GetValueFor(PersistanceKey.SUPER_MOSHLING_EGGS));

        // ShowSpoonsPopupEvent is recorded under its type's full name.
        List<IEvent> spoons = Recorder.Listen(typeof(ShowSpoonsPopupEvent).ToString());
        // A second tap on the egg, now cleaned and with no spoon left, raises one spoon popup
        // event with useSpoon false. It loads no scene and hatches nothing.
        superSnoodle.Find("EggButton").GetComponent<Button>().onClick.Invoke();
        PlayAnimations(40);
        Assert.True(Engine.RunUntil(() => spoons.Count > 0, 200));
        Assert.False(((ShowSpoonsPopupEvent)Assert.Single(spoons)).useSpoon);
        Assert.Null(GameScene.Loading());
        Assert.False(model.MoshlingLibrary.HasUnlockedMoshling(9));
    }

    /// <summary>The collection and Bumbletron scenes, the Bumbletron's video, and an empty mail feed (the game online).</summary>
    private static void SetUpBumbletron()
    {
        // The collection scene is registered here as well, because the Bumbletron flow starts from
        // it and returns to it.
        RegisterCollectionScene();
        Engine.RegisterScene("Bumbletron", BuildBumbletronScene);
        // The video file is named Bumbletron.mp4 in the server's video folder and filled with a
        // fixed eight-byte array.
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(GameHost.Server.VideoFolder, "Bumbletron.mp4"), new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
        GameScene.ServeMail();
    }

    private static void BuildBumbletronScene()
    {
        // The controller and play area share the root and refer to each other.
        GameObject root = Root("Bumbletron");
        BumbletronPlayAreaController controller = root.AddComponent<BumbletronPlayAreaController>();
        BumbletronPlayArea area = root.AddComponent<BumbletronPlayArea>();
        Set(controller, "_playArea", area);
        Set(area, "_bumbletronPlayAreaController", controller);
        GameObject ui = Child(root, "UI");
        Set(area, "_canvasUI", ui);
        Set(area, "_exitButton", Add<Button>(ui, "Exit"));
        // World holds the machine and its egg. The machine's animator and receiver go to the area,
        // and the animator is also shared with the hatch animation below.
        GameObject world = Child(root, "World", false);
        Set(area, "_world", world);
        var machine = Animated(world, "Machine");
        Set(area, "_bumbletronAnimator", machine.Item2);
        Set(area, "_bumbletronAnimationEventReciever", machine.Item3);
        // The egg sits inside the machine. Its hatch controller comes from GameScene and is taken
        // by the area as its hatch controller.
        GameObject egg = Child(machine.Item1, "Egg", false);
        SuperMoshlingEggHatchController hatch = GameScene.HatchController<SuperMoshlingEggHatchController>(egg);
        // The mask material is built with a null shader and named EggMask.
        Set(hatch, "_eggMaskMaterial", new Material((Shader)null) { name = "EggMask" });
        Set(area, "_hatchController", hatch);
        // Eight taps crack the egg. The hatch test taps ten times.
        Set(area, "_tapsToCrack", 8);
        foreach (string clip in new[] { "_music", "_eggTappedSound", "_eggHatchSound" }) Set(area, clip, Clip(clip.TrimStart('_')));

        // The hatch reveal lives under UI. It gets GameScene's shared hatch animation parts, and
        // the controller plays it.
        GameObject reveal = Child(ui, "HatchAnimation");
        SuperMoshlingHatchAnimation animation = reveal.AddComponent<SuperMoshlingHatchAnimation>();
        GameScene.HatchAnimationParts(animation, reveal);
        Set(animation, "_bumbletronAnimator", machine.Item2);
        Set(controller, "_moshlingHatchAnimation", animation);
        Activate(root);
    }

    /// <summary>The MoshlingCollection scene, with its sets bundle on the bundle server.</summary>
    internal static void RegisterCollectionScene()
    {
        // The sets bundle is served before the scene is registered. The collection lays out the
        // library's sets from it.
        GameScene.ServeBundle("sets");
        Engine.RegisterScene("MoshlingCollection", BuildMoshlingCollectionScene);
    }

    private static void BuildMoshlingCollectionScene()
    {
        // The collection sits under a GameCanvas root that carries the Canvas.
        GameObject canvas = Root("GameCanvas", true);
        canvas.AddComponent<Canvas>();
        GameObject root = Child(canvas, "MoshlingCollection");
        // Controller and view share the MoshlingCollection object. Paths like ScrollGroup/Sets
        // work from either one's transform.
        MoshlingCollectionPlayAreaController controller = root.AddComponent<MoshlingCollectionPlayAreaController>();
        MoshlingCollectionView view = root.AddComponent<MoshlingCollectionView>();
        Set(controller, "_view", view);
        Set(controller, "_musicZoo", Clip("zoo"));
        Set(view, "_friendliesBannerContainer", Child(root, "FriendliesBanner"));
        // The single-set prefab and the stacked-set prefab are both given to the view. The entry
        // prefabs differ by kind: moshling, adopted and super moshling.
        Set(view, "_setViewPrefab", SingleSetPrefab());
        Set(view, "_specialSetViewPrefab", StackedSetPrefab());
        Set(view, "_moshlingViewPrefab", EntryPrefab<MoshlingCollectionMoshlingView>("MoshlingEntry"));
        Set(view, "_adoptedMoshlingPrefab", EntryPrefab<MoshlingCollectionAdoptedMoshlingView>("AdoptedEntry"));
        Set(view, "_superMoshlingPrefab", EntryPrefab<MoshlingCollectionSuperMoshlingView>("SuperMoshlingEntry"));
        Set(view, "_superMoshlingEggAnimation", EggFoundPrefab());

        GameObject scroll = Child(root, "ScrollGroup");
        scroll.AddComponent<Animator>();
        Set(view, "_scrollRect", scroll.AddComponent<ScrollRect>());
        // Sets is the VerticalLayoutGroup the set views go into. Tests find sets and entries under
        // ScrollGroup/Sets/<set>/<filename>.
        Set(view, "_setViewTarget", Add<VerticalLayoutGroup>(scroll, "Sets"));
        Set(view, "_exitButton", Add<Button>(root, "Exit"));
        Set(view, "_moshlingsCountLabel", Add<Text>(root, "Count"));
        // The currency counter has its Rox label and RoxCounter child set before the view receives
        // it.
        CurrencyCounter counter = Add<CurrencyCounter>(root, "CurrencyCounter");
        Set(counter, "_currencyLabel", Add<Text>(counter.gameObject, "Rox"));
        Set(counter, "_roxCounter", Child(counter.gameObject, "RoxCounter"));
        Set(view, "_currencyCounter", counter);
        ItemUnlockedInShopPopUp wallpaper = Add<ItemUnlockedInShopPopUp>(root, "NewWallpaper");
        Set(wallpaper, "_animator", wallpaper.gameObject.AddComponent<Animator>());
        Set(wallpaper, "_itemImage", Add<Image>(wallpaper.gameObject, "Item"));
        Set(wallpaper, "_itemName", Add<Text>(wallpaper.gameObject, "Name"));
        Set(wallpaper, "_okBtn", Add<Button>(wallpaper.gameObject, "Ok"));
        Set(wallpaper, "_panel", Child(wallpaper.gameObject, "Panel").transform);
        // The new wallpaper popup starts inactive.
        wallpaper.gameObject.SetActive(false);
        Set(view, "_newWallpaperPopUp", wallpaper);
        foreach (string clip in new[] { "_scrollStart", "_scrollLoop", "_scrollEnd", "_uiScroll" }) Set(view, clip, Clip(clip.TrimStart('_')));
        var sucker = Animated(root, "Sucker");
        // SuckerAnimation's public fields are assigned directly, while the view itself gets only
        // the sucker's animator.
        SuckerAnimation suckerAnimation = sucker.Item1.AddComponent<SuckerAnimation>();
        suckerAnimation.sucker = sucker.Item1;
        suckerAnimation.eggHolder = Child(sucker.Item1, "EggHolder", false).transform;
        suckerAnimation.animator = sucker.Item2;
        Set(view, "_suckerAnimation", sucker.Item2);
        Set(view, "_animationEggHolder", Child(root, "AnimationEggHolder").transform);
        // The info popup is built last, before the canvas is activated.
        Set(view, "_popup", InfoPopup(root));
        Activate(canvas);
    }

    private static MoshlingCollectionSingleSetView SingleSetPrefab()
    {
        // Engine.CreatePrefab makes an object to be used as a prefab. The set view and its label,
        // backgrounds, shelf, particles and completion sound go on it.
        GameObject prefab = Engine.CreatePrefab("SingleSet");
        prefab.AddComponent<RectTransform>();
        MoshlingCollectionSingleSetView set = prefab.AddComponent<MoshlingCollectionSingleSetView>();
        Set(set, "_setLabel", Add<Text>(prefab, "Label"));
        Set(set, "_setBackground", Add<Image>(prefab, "Background"));
        Set(set, "_setBackgroundAnimation", Add<Image>(prefab, "BackgroundAnimation"));
        Set(set, "_shelfImage", Add<Image>(prefab, "Shelf"));
        // The hide list holds a single texture image.
        Set(set, "_backgroundTexturesToHide", new List<Image> { Add<Image>(prefab, "Texture") });
        Set(set, "_particleHolder", Add<ParticleSystem>(prefab, "Particles").gameObject);
        Set(set, "_setCompletedSound", Clip("set_completed"));
        return set;
    }

    private static MoshlingCollectionStackedSetView StackedSetPrefab()
    {
        // The stacked set carries its own layout group and layout element, and is filled at
        // runtime from the background, shelf and add-friend prefabs it is given.
        GameObject prefab = Engine.CreatePrefab("StackedSet");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<VerticalLayoutGroup>();
        prefab.AddComponent<LayoutElement>();
        MoshlingCollectionStackedSetView set = prefab.AddComponent<MoshlingCollectionStackedSetView>();
        Set(set, "_setLabel", Add<Text>(prefab, "Label"));
        // The background and shelf are separate prefabs, placed under Backgrounds and Shelves.
        GameObject background = Engine.CreatePrefab("SetBackground");
        MoshlingCollectionStackedSetViewBG backgroundView = background.AddComponent<MoshlingCollectionStackedSetViewBG>();
        Set(backgroundView, "_backgroundPattern", Add<Image>(background, "Pattern"));
        Set(set, "_backgroundPrefab", backgroundView);
        GameObject shelf = Engine.CreatePrefab("Shelf");
        Add<Image>(shelf, "Shelf");
        Set(set, "_shelfPrefab", shelf);
        Set(set, "_backgroundTarget", Child(prefab, "Backgrounds").transform);
        Set(set, "_shelfTarget", Child(prefab, "Shelves").transform);
        // The add-friend shelf has a button, a moshling image and an OffLine child.
        GameObject addFriend = Engine.CreatePrefab("AddFriend");
        AddFriendShelfView addFriendView = addFriend.AddComponent<AddFriendShelfView>();
        Set(addFriendView, "_button", Add<Button>(addFriend, "Button"));
        Set(addFriendView, "_moshlingImage", Add<Image>(addFriend, "Moshling"));
        Set(addFriendView, "_offLineIcon", Child(addFriend, "OffLine"));
        Set(set, "_addFriendShelfViewPrefab", addFriendView);
        return set;
    }

    private static T EntryPrefab<T>(string name) where T : MoshlingCollectionAbstractView
    {
        // Every entry kind gets a Moshling image, a Favourite badge that starts inactive, a
        // MoreInfo button, an AnimationEventReciever and an Animator. The egg test raises complete
        // on that receiver.
        GameObject prefab = Engine.CreatePrefab(name);
        prefab.AddComponent<RectTransform>();
        T entry = prefab.AddComponent<T>();
        Set(entry, "_moshlingTarget", Add<Image>(prefab, "Moshling"));
        GameObject favourite = Child(prefab, "Favourite");
        favourite.SetActive(false);
        Set(entry, "_favouriteImage", favourite.AddComponent<Image>());
        Set(entry, "_moreInfoButton", Add<Button>(prefab, "MoreInfo"));
        prefab.AddComponent<AnimationEventReciever>();
        Set(entry, "_animator", prefab.AddComponent<Animator>());
        // Only the plain moshling entry gets a shadow and counter parts.
        if (entry is MoshlingCollectionMoshlingView)
        {
            Set(entry, "_shadow", Add<Image>(prefab, "Shadow"));
            Set(entry, "_counter", Add<Image>(prefab, "Counter"));
            Set(entry, "_counterLabel", Add<Text>(prefab, "CounterLabel"));
        }
        // Entries other than super moshlings get a CodeLocation image, which the egg test expects
        // hidden after unlock. Super moshling entries instead get NotFound, the two egg states and
        // EggButton, the paths the tests look for.
        if (!(entry is MoshlingCollectionSuperMoshlingView)) Set(entry, "_codeLocationImage", Add<Image>(prefab, "CodeLocation"));
        else
        {
            Set(entry, "_notFoundImage", Add<Image>(prefab, "NotFound"));
            Transform eggs = Child(prefab, "Eggs").transform;
            Set(entry, "_eggsHolder", eggs);
            // UncleanedEgg and CleanedEgg are siblings under Eggs. The tests tell the egg's state
            // by which one is active.
            Image uncleaned = Add<Image>(eggs.gameObject, "UncleanedEgg");
            Image cleaned = Add<Image>(eggs.gameObject, "CleanedEgg");
            Set(entry, "_uncleanedEgg", uncleaned.gameObject);
            Set(entry, "_cleanedEgg", cleaned.gameObject);
            Set(entry, "_uncleanedEggImg", uncleaned);
            Set(entry, "_cleanedEggImg", cleaned);
            Set(entry, "_eggSilhouetteButton", Add<Button>(prefab, "Silhouette"));
            Set(entry, "_eggTappedButton", Add<Button>(prefab, "EggButton"));
            Set(entry, "_offLineIcon", Child(prefab, "OffLine"));
        }
        return entry;
    }

    private static SuperMoshlingEggFoundAnimation EggFoundPrefab()
    {
        // The egg-found animation has a claw with one segment, a chain, an egg holder and five
        // named sound clips.
        GameObject prefab = Engine.CreatePrefab("EggFound");
        prefab.AddComponent<RectTransform>();
        SuperMoshlingEggFoundAnimation animation = prefab.AddComponent<SuperMoshlingEggFoundAnimation>();
        Set(animation, "_clawSegments", new[] { Child(prefab, "Segment").transform });
        Set(animation, "_claw", Add<Image>(prefab, "Claw"));
        Set(animation, "_chainParent", Child(prefab, "Chain").transform);
        Set(animation, "_eggHolder", Child(prefab, "EggHolder").transform);
        foreach (string clip in new[] { "_grabberStart", "_grabberEnd", "_grabberLoop", "_grabberGrab", "_eggDrop" }) Set(animation, clip, Clip(clip.TrimStart('_')));
        return animation;
    }

    private static MoshlingCollectionInfoPopup InfoPopup(GameObject root)
    {
        // The popup starts inactive. The collection test expects MoreInfo to activate it.
        GameObject go = Child(root, "InfoPopup");
        go.SetActive(false);
        MoshlingCollectionInfoPopup popup = go.AddComponent<MoshlingCollectionInfoPopup>();
        // Each named part becomes a child whose name is the field name without its underscore.
        foreach (string child in new[] { "_loadingSpinnerBlocker", "_decorations", "_unhatchedSection", "_scrollSection", "_loadingSpinner", "_statsContainer",
            "_moshlingNumber", "_moshlingCollected", "_arcadeRating", "_moshlingKept", "_moshlingGift" })
            Set(popup, child, Child(go, child.TrimStart('_')));
        // Labels follow the same rule, so the number label is moshlingNumberText, the path the
        // collection test reads for #2.
        foreach (string label in new[] { "_moshlingNumberText", "_moshlingCollectedText", "_moshlingKeptText", "_speciesLabel" }) Set(popup, label, Add<Text>(go, label.TrimStart('_')));
        Set(popup, "_nameLabel", Add<Text>(go, "Name"));
        Set(popup, "_background", Add<Image>(go, "Background"));
        Set(popup, "_closeButton", Add<Button>(go, "Close"));
        Set(popup, "_moshlingHolder", Child(go, "MoshlingHolder").transform);
        Set(popup, "_lockedMoshlingImage", Add<Image>(go, "LockedMoshling"));
        // The favourite and unfavourite sprites are placeholders from TreehouseRoomScene.
        Set(popup, "_favouriteImage", TreehouseRoomScene.Placeholder("favourite"));
        Set(popup, "_unfavouriteImage", TreehouseRoomScene.Placeholder("unfavourite"));
        Button favourite = Add<Button>(go, "Favourite");
        // Button.image sets the button's target graphic, giving the Favourite button an Image to
        // swap sprites on.
        favourite.image = favourite.gameObject.AddComponent<Image>();
        Set(popup, "_favouriteButton", favourite);
        GameObject change = Child(go, "ChangeFavourite");
        // ChangeFavourite starts inactive. Its Confirm button is the one that makes the change.
        change.SetActive(false);
        ChangeFavouritePromptView changeView = change.AddComponent<ChangeFavouritePromptView>();
        Set(changeView, "_confirmButton", Add<Button>(change, "Confirm"));
        Set(changeView, "_cancelButton", Add<Button>(change, "Cancel"));
        Set(changeView, "_previousMoshlingImage", Add<Image>(change, "Previous"));
        Set(changeView, "_newMoshlingImage", Add<Image>(change, "New"));
        Set(popup, "_changeFavouritePopUpView", changeView);
        // Each friend button gets its own Button, a LocaleText label and an OffLine child.
        foreach (string button in new[] { "_visitHomeButton", "_visitZooButton", "_sendGiftButton", "_removeFriendButton" })
        {
            FriendliesZooButton friendButton = Add<FriendliesZooButton>(go, button.TrimStart('_'));
            friendButton.button = friendButton.gameObject.AddComponent<Button>();
            Set(friendButton, "_label", Add<LocaleText>(friendButton.gameObject, "Label"));
            Set(friendButton, "_offLineIcon", Child(friendButton.gameObject, "OffLine"));
            Set(popup, button, friendButton);
        }
        RemoveFriendPromptView remove = Add<RemoveFriendPromptView>(go, "RemoveFriend");
        Set(remove, "_yesButton", Add<Button>(remove.gameObject, "Yes"));
        Set(remove, "_noButton", Add<Button>(remove.gameObject, "No"));
        Set(popup, "_removeFriendPromptView", remove);
        InfoPopupMonstarsStat monstars = Add<InfoPopupMonstarsStat>(go, "Monstars");
        // The sprites model holds one entry, for the BASIC level.
        MonstarsSpritesModel sprites = ScriptableObject.CreateInstance<MonstarsSpritesModel>();
        sprites.monstarsSpritesData = new[] { new MonstarsSpritesData { monstarLevelType = MonstarLevelType.BASIC } };
        Set(monstars, "_monstarsSpritesModel", sprites);
        Set(monstars, "_starIcon", Add<Image>(monstars.gameObject, "Star"));
        Set(monstars, "_levelLabel", Add<TMPro.TextMeshProUGUI>(monstars.gameObject, "Level"));
        Set(monstars, "_pointsLabel", Add<TMPro.TextMeshProUGUI>(monstars.gameObject, "Points"));
        Set(popup, "_monstarStat", monstars);
        // The code, likes and dislikes sections each get a header, details text, a ten-slot sprite
        // array and ten seed images named Seed0 to Seed9.
        foreach (string section in new[] { "_code", "_likes", "_dislikes" })
        {
            MoshlingCollectionInfoPopupSection sectionView = Add<MoshlingCollectionInfoPopupSection>(go, section.TrimStart('_'));
            Set(sectionView, "_header", Child(sectionView.gameObject, "Header"));
            Set(sectionView, "_headerText", Add<Text>(sectionView.gameObject, "HeaderText"));
            Set(sectionView, "_details", Add<Text>(sectionView.gameObject, "Details"));
            Set(sectionView, "_seedSprites", new Sprite[10]);
            Set(sectionView, "_codeImages", Enumerable.Range(0, 10).Select(i => Add<Image>(sectionView.gameObject, "Seed" + i)).ToArray());
            Set(popup, section, sectionView);
        }
        return popup;
    }

    [Fact]
    public void AMoshlingNotRegisteredOfflineIsRegisteredOnRetryUnderACodeAFriendCanLookUp()
    {
        // This test runs no scene. It bootstraps the host and uses the generator and friend lookup
        // straight from a new GameModel.
        GameHost.BootstrapBehindTheLicence();
        MoshlingLibrary library = new GameModel().MoshlingLibrary;
        // MoshlingRegisteredEvent is recorded so the test can check that none fires on failure and
        // exactly one fires on success.
        List<IEvent> registered = Recorder.Listen(MoshlingRegisteredEvent.NAME);
        CodeGenerator generator = new GameObject("Intro").AddComponent<CodeGenerator>();
        bool? success = null;
        // The server URL variable is saved and changed only for the first attempt, then restored
        // before the retry.
        string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1");
        // The arguments 4 and 2 produce the filename custom5-3 checked below: each number ends up
        // one higher in the filename.
        generator.GenerateCustomMoshling("Bubbles", 4, 2, library, ok => success = ok);
        Engine.RunUntil(() => success != null, 400);
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
        // The failed attempt reports false, adopts nothing and raises no registered event.
        Assert.False(success);
        Assert.Null(library.GetAdoptedMoshling());
        Assert.Empty(registered);

        success = null;
        // Retry reports through the same callback, so success is reset before it.
        generator.Retry();
        Engine.RunUntil(() => success != null, 400);
        Assert.True(success);
        CustomMoshlingInfo adopted = (CustomMoshlingInfo)library.GetAdoptedMoshling().moshlingInfo;
        // The registered event carries the adopted moshling's id.
        Assert.Equal(adopted.moshlingID, ((MoshlingRegisteredEvent)Assert.Single(registered)).moshlingID);
        Assert.Equal("custom5-3", adopted.filename);
        // The generated likes and dislikes differ.
        Assert.NotEqual(adopted.likesID, adopted.dislikesID);
        // The id must appear in the persisted custom moshlings.
        Assert.Contains(adopted.moshlingID.ToString(), PersistanceSystem.GetValueFor(PersistanceKey.CUSTOM_MOSHLINGS));

        CustomMoshlingInfo looked = null;
        FriendlyInfoService friend = new GameObject("Friend").AddComponent<FriendlyInfoService>();
        // The friend service reports success into looked and fails the test on any error.
        friend.Setup(info => looked = info, error => Assert.Fail(error));
        friend.RequestDetails(adopted.code);
        Engine.RunUntil(() => looked != null, 400);
        // Only the serialized text from the first '#' onward is compared, so the part before it
        // may differ. For example, A#x#y and B#x#y compare equal.
        Assert.Equal(adopted.Serialize().Substring(adopted.Serialize().IndexOf('#')), looked.Serialize().Substring(looked.Serialize().IndexOf('#')));
    }

    private static void BuildIntroductionScene()
    {
        // The intro root has the controller, fade, restore button and sounds, then a loading
        // screen that starts inactive, the three screens under Screens, and the reveal.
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
        // The loading screen is given white and red as its two background colours.
        Set(loading, "_backgroundColours", new[] { Color.white, Color.red });
        loadingScreen.SetActive(false);
        Set(controller, "_introLoadingScreenView", loading);

        // Screens keeps the three screens as children, and the controller gets each screen's view.
        GameObject screens = Child(root, "Screens", false);
        Set(controller, "_eggSelectionView", BuildEggSelection(screens));
        Set(controller, "_eggHatchingView", BuildEggHatching(screens));
        Set(controller, "_colouringView", BuildColouring(screens));
        Set(controller, "_revealAnimation", BuildReveal(root));
        Activate(root);
    }

    private static (GameObject, Animator, AnimationEventReciever) Animated(GameObject parent, string name)
    {
        // The child is made, then an Animator and an AnimationEventReciever are added to it. The
        // tuple returns object, animator and receiver in that order, as Item1 to Item3.
        GameObject go = Child(parent, name, false);
        return (go, go.AddComponent<Animator>(), go.AddComponent<AnimationEventReciever>());
    }

    private static EggSelectionView BuildEggSelection(GameObject screens)
    {
        // Four eggs are built at x = -3 + 2i, which gives -3, -1, 1 and 3 at y = -2. Each has a
        // CircleCollider2D so TapAt can hit it.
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
            // Each egg's view sits on its own animated child, EggView.
            egg.eggView = Animated(eggObject, "EggView").Item1.AddComponent<EggView>();
            egg.shadow = Child(eggObject, "Shadow", false);
            eggs.Add(egg);
        }
        Set(view, "_eggs", eggs);
        GameObject arm = Child(screen, "SuckerArm", false);
        // The sucker arm sits above the eggs, at y = 4.
        arm.transform.position = new Vector3(0f, 4f, 0f);
        var sucker = Animated(arm, "Sucker");
        Set(view, "_sucker", sucker.Item1);
        Set(view, "_suckerAnimator", sucker.Item2);
        Set(view, "_suckerAnimEventReciever", sucker.Item3);
        foreach (string clip in new[] { "_factoryClip", "_eggJumpClip", "_suckerMoveDownAudioClip", "_suckerMoveUpAudioClip", "_suckerSuckAudioClip", "_eggEnterPipeClip", "_stageCompleteClip" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        // Three select clips are given.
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
        // One Crack prefab is shared by all three hatch controllers.
        GameObject crack = Engine.CreatePrefab("Crack");
        crack.AddComponent<SpriteRenderer>();
        List<IntroEggHatchController> controllers = new List<IntroEggHatchController>();
        List<Transform> holders = new List<Transform>();
        List<GameObject> shadows = new List<GameObject>();
        string[] sides = { "Left", "Centre", "Right" };
        for (int i = 0; i < 3; i++)
        {
            var egg = Animated(screen, sides[i] + "Egg");
            // The three eggs sit at x = -3 + 3i, which gives -3, 0 and 3, so the centre egg is at
            // the origin's x.
            egg.Item1.transform.position = new Vector3(-3f + 3f * i, -1f, 0f);
            IntroEggHatchController hatch = GameScene.HatchController<IntroEggHatchController>(egg.Item1, crack);
            Set(hatch, "_eggSpawnPoints", Child(egg.Item1, "SpawnPoint", false).transform);
            controllers.Add(hatch);
            holders.Add(Animated(screen, sides[i] + "Holder").Item1.transform);
            shadows.Add(Animated(screen, sides[i] + "Shadow").Item1);
            // The field names become _leftMoshlingButton, _centreMoshlingButton and
            // _rightMoshlingButton, and the objects LeftMoshling, CentreMoshling and
            // RightMoshling. The intro test invokes CentreMoshling.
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
        // The colouring screen starts inactive. The intro test waits for it to become active.
        screen.SetActive(false);
        MoshlingColouringView view = screen.AddComponent<MoshlingColouringView>();
        var sucker = Animated(screen, "Sucker");
        Set(view, "_sucker", sucker.Item1);
        Set(view, "_moshlingHolder", Animated(screen, "MoshlingHolder").Item1.transform);
        GameObject ui = Child(screen, "ColouringUI");
        Set(view, "_colouringUI", ui);
        List<Button> colours = new List<Button>();
        // Buttons Colour0 to Colour3 each get an Image. The intro test presses Colour2.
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
        // The view's animator is the one on Pipes.
        Set(view, "_animator", Animated(screen, "Pipes").Item2);
        Set(view, "_paintCloud", Child(screen, "PaintCloud"));
        GameObject naming = Child(screen, "EnterName");
        // EnterName starts inactive. Its Error child is what the intro test checks when a name is
        // rejected.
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
        // The reveal holds the moshling target, backgrounds, name and species labels, fireworks,
        // the code view and the alphabet animation.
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
        // Five fireworks are built, Firework0 to Firework4.
        Set(view, "_fireworks", Enumerable.Range(0, 5).Select(i => Child(reveal, "Firework" + i)).ToList());
        Set(view, "_confetti", Child(reveal, "Confetti"));
        Set(view, "_treehouseButton", Child(reveal, "TreehouseButton"));
        Set(view, "_treehouseMoshlingImage", Add<Image>(reveal, "TreehouseMoshling"));
        Set(view, "_canvas", reveal.AddComponent<Canvas>());
        Set(view, "_moshlingCode", Child(reveal, "Code"));
        Set(view, "_codeText", Add<Text>(reveal, "CodeText"));
        CodeView code = Add<CodeView>(reveal, "CodeSeeds");
        // Ten 1x1 sprites fill the code view's seed sprites, matching its ten seed images.
        Set(code, "_seedSprites", Enumerable.Range(0, 10).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray());
        Set(code, "_codeImages", Enumerable.Range(0, 10).Select(i => Add<Image>(code.gameObject, "Seed" + i)).ToArray());
        Set(view, "_codeView", code);
        Set(view, "_codeConfirmButton", Add<Button>(reveal, "CodeConfirm"));
        // The alphabet animation has its own name and letter holders, separate from the reveal's.
        IntroRevealAlphabet alphabet = Add<IntroRevealAlphabet>(reveal, "Alphabet");
        Set(alphabet, "_moshlingNameHolder", Child(reveal, "AlphabetName").transform);
        Set(alphabet, "_letterHolder", Child(reveal, "AlphabetLetters").transform);
        Set(view, "_alphabetAnimation", alphabet);
        foreach (string clip in new[] { "_fireworksClip", "_celebrationMusicClip", "_drumRollClip", "_tadaaClip", "_horrayClip", "_moshlingFlyToZooSfx" })
            Set(view, clip, Clip(clip.TrimStart('_')));
        return view;
    }
}
