/*
 * Tests the seasonal events through the Game scene. Each test sets the server clock to a date in
 * the current year and registers the season's prefabs in their shared bundles. It then checks
 * which season is picked, what the Twistmas treehouse hub and the Halloween overlays show, and
 * what is kept across a restart. Startup is split in two steps: StartOn runs the bootstrap, which
 * picks the season and adds its bundle to the permanent scene bundles. LoadSeasonContent then
 * loads that bundle and calls InitComponents, and only after both does IsSeasonActive turn true.
 * TwistmasTreehouse runs the whole Game scene instead.
 */
using System;
using System.Collections.Generic;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class SeasonalHubTests : IDisposable
{
    /// <summary>
    /// Every test starts from a fresh host, so persisted keys and singletons from an earlier test
    /// don't carry into the season picked here.
    /// </summary>
    public SeasonalHubTests()
    {
        GameHost.FreshStart();
    }

    public void Dispose()
    {
        // Clearing the server time lets later tests read the clock again instead of the date this
        // test forced.
        GameHost.Server.Time = null;
    }

    /// <summary>The start on a server date of this year, up to the bootstrap's SeasonalEventComponent.</summary>
    private static void StartOn(int month, int day)
    {
        // The year comes from the real clock, so the season windows are checked against this
        // year's calendar. Noon UTC keeps the calendar day the same under any time-zone offset up
        // to twelve hours.
        GameHost.Server.Time = new DateTime(DateTime.Now.Year, month, day, 12, 0, 0, DateTimeKind.Utc);
        GameHost.BootstrapBehindTheLicence();
    }

    /// <summary>What the Game scene does next: PlayAreaController loads the permanent bundles (the season's among
    /// them), then GameController.InitGameController starts the season's content.</summary>
    private static void LoadSeasonContent()
    {
        // The flag is set by the load callback. RunUntil fails the assertion if the callback
        // hasn't run within 400 steps, so a missing season bundle shows up here and not as a null
        // prefab later.
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES,
            Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 400));
        // InitComponents gets a new, empty GameModel, so the season starts without any player
        // save.
        SeasonalEventManager.Instance.InitComponents(new GameModel());
    }

    /// <summary>The Game scene started on a December server date of this year for a returning player; the season's
    /// treehouse prefab created as PlayAreaController creates it once the Treehouse loads.</summary>
    private static SeasonalTreehouse TwistmasTreehouse(int day, Action beforeGame = null)
    {
        // The date must be set before the game starts, because the season is picked during
        // startup.
        GameHost.Server.Time = new DateTime(DateTime.Now.Year, 12, day, 12, 0, 0, DateTimeKind.Utc);
        RegisterTwistmasTreehouse();
        // A caller's beforeGame replaces ReturningPlayer rather than adding to it, so a custom
        // setup has to call ReturningPlayer itself, as the first test does.
        GameScene.Start(beforeGame ?? GameScene.ReturningPlayer);
        GameScene.WaitForPlayArea<AbstractPlayAreaInterface>();
        // The treehouse prefab is created by hand here. Engine.Step lets the instantiation
        // complete before FindObjectOfType looks for it, which otherwise returns null.
        SeasonalEventManager.Instance.CreateScenePrefab("Treehouse");
        Engine.Step();
        return UnityEngine.Object.FindObjectOfType<SeasonalTreehouse>();
    }

    private static List<string> TutorialIds(List<IEvent> tutorials)
    {
        // Every recorded event is cast to TutorialEvent, so any other event type on the tutorial
        // channel throws InvalidCastException.
        return tutorials.ConvertAll(e => ((TutorialEvent)e).Request.TutorialID);
    }

    [Fact]
    public void TwistmasInDecemberBringsItsTreehouseHubWhoseOverlaysFollowTheRoomAndWhoseTreeOpensTheGame()
    {
        // The Twistmas tree state is persisted before the game starts so the hall's tree reads it
        // when it is set up.
        SeasonalTreehouse treehouse = TwistmasTreehouse(10, () =>
        {
            GameScene.ReturningPlayer();
            PersistanceSystem.PersistData(PersistanceKey.TWISTMAS_TREE, "0,2:2,1");
        });
        Assert.True(SeasonalEventManager.Instance.IsSeasonActive);
        Assert.Equal("twistmas", PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT));
        GameObject house = treehouse.transform.Find("HouseOverlay").gameObject;
        GameObject hall = treehouse.transform.Find("HallEntranceOverlay").gameObject;
        // On entering the treehouse only the house overlay shows; the hall overlay stays hidden
        // until its room is tapped.
        Assert.True(house.activeSelf && !hall.activeSelf);

        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.ENTRANCE_HALL));
        Assert.True(hall.activeSelf && !house.activeSelf);

        // The hall's tree, as TwistmasHallView set it up: the baubles the player hung, and a tap opens the tree game
        TwistmasTreeItem tree = hall.GetComponentInChildren<TwistmasTreeItem>(true);
        // Passing true includes inactive renderers, so all three baubles are returned in hierarchy
        // order Bauble0, Bauble1, Bauble2.
        SpriteRenderer[] baubles = tree.GetComponentsInChildren<SpriteRenderer>(true);
        // With sprites bauble_001 and bauble_002 registered, the persisted "0,2:2,1" leaves the
        // first target on bauble_002, the middle one empty and the last on bauble_001.
        Assert.Equal(new[] { "bauble_002", null, "bauble_001" }, Array.ConvertAll(baubles, b => b.sprite == null ? null : b.sprite.name));
        // Recorder keys its list by the event type's full name, and the list keeps filling while
        // the test runs.
        List<IEvent> loads = Recorder.Listen(typeof(LoadPlayAreaEvent).ToString());
        tree.GetComponentInChildren<Button>().onClick.Invoke();
        // Assert.Single fails on zero or on two loads, so one tap must send exactly one
        // LoadPlayAreaEvent for the TwistmasTree scene.
        Assert.Equal("TwistmasTree", ((LoadPlayAreaEvent)Assert.Single(loads)).sceneName);

        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.KITCHEN));
        // Tapping any other room hides both overlays; ExitRoomEvent afterwards brings the house
        // overlay back, never the hall.
        Assert.False(hall.activeSelf || house.activeSelf);
        EventManager.Instance.TriggerEvent(new ExitRoomEvent());
        Assert.True(house.activeSelf && !hall.activeSelf);
    }

    [Fact]
    public void TwistmasGiftsOpenedInTheHallGiveAllPotionsAndTheSparkleMoshlingAndStayOpenedAfterARestart()
    {
        // December 26 falls inside the Twistmas window.
        TwistmasTreehouse(26);
        GameModel model = UnityEngine.Object.FindObjectOfType<GameController>().GameModel;
        // Listening starts before the hall is entered so the hall's entry tutorial is recorded.
        List<IEvent> tutorials = Recorder.Listen(TutorialEvent.NAME);
        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.ENTRANCE_HALL));
        TwistmasGiftsView gifts = UnityEngine.Object.FindObjectOfType<TwistmasGiftsView>();
        Button potionsGift = gifts.transform.Find("NonMemberGift").GetComponent<Button>();
        Button memberGift = gifts.transform.Find("MemberGift").GetComponent<Button>();
        // Entering the hall shows one tutorial, the member-entry one, before any gift is opened.
        Assert.Equal(new[] { "tutorial_tree_home_enter_member" }, TutorialIds(tutorials));

        potionsGift.onClick.Invoke();
        List<ItemModel> potions = model.ItemLibrary.items[ItemType.POTION];
        // The potions gift grants every item listed under POTION in the item library, not just a
        // subset.
        Assert.All(potions, potion => Assert.True(model.InventoryModel.HasItem(potion)));
        Assert.True(Engine.RunUntil(() => TutorialIds(tutorials).Contains("tutorial_tree_home_potion_present"), 400));
        memberGift.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => TutorialIds(tutorials).Contains("tutorial_tree_home_sparkle_present"), 400));
        Assert.True(model.MoshlingLibrary.HasUnlockedMoshling(270));
        // The longer 800-step limit covers every recorded tutorial being marked complete,
        // including the two gift tutorials.
        Assert.True(Engine.RunUntil(() => TutorialIds(tutorials).TrueForAll(Tutorials.TutorialController.HasCompletedTutorial), 800));

        GameHost.Restart();
        PersistanceSystem.LoadAllData();
        // Both gifts are persisted as opened, in the order potions then member gift.
        Assert.Equal("True,True", PersistanceSystem.GetValueFor(PersistanceKey.TWISTMAS_GIFTS));
        // Leaving and re-entering the hall makes the view read the restored gift state again.
        // Opened gifts stay hidden and the early-present tutorial is never added to the list
        // recorded since the start.
        EventManager.Instance.TriggerEvent(new ExitRoomEvent());
        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.ENTRANCE_HALL));
        Assert.False(potionsGift.gameObject.activeSelf || memberGift.gameObject.activeSelf);
        Assert.DoesNotContain("tutorial_tree_home_early_present", TutorialIds(tutorials));
    }

    [Fact]
    public void HalloweenOverlaysHangTheirGhostsAndSpiderFromTheSeasonBundle()
    {
        // October 20 with only the bootstrap run; the overlays are registered before
        // LoadSeasonContent so the halloween bundle holds them when it is loaded.
        StartOn(10, 20);
        RegisterHalloweenOverlays();
        LoadSeasonContent();
        Assert.Equal("halloween", SeasonalEventManager.Instance.SeasonID);

        // A "Map" object must exist before CreateScenePrefab("Map"); the assertion below finds the
        // spider overlay among its children.
        GameObject map = new GameObject("Map");
        SeasonalEventManager.Instance.CreateScenePrefab("Map");
        SeasonalEventManager.Instance.CreateScenePrefab("Arcade");
        SeasonalEventManager.Instance.CreateScenePrefab("Treehouse");
        // One step lets the three created prefabs finish instantiating before they are searched
        // for.
        Engine.Step();

        GAFBakedMovieClip spider = map.GetComponentInChildren<MapHalloweenOverlayView>().GetComponentInChildren<GAFBakedMovieClip>();
        Assert.Equal("Foreground", spider.settings.spriteLayerName);
        // The spider clip's sorting layer and order are checked, which come from the overlay view
        // once it is created.
        Assert.Equal(20, spider.settings.spriteLayerValue);
        GAFBakedMovieClip[] ghosts = UnityEngine.Object.FindObjectOfType<ArcadeHalloweenOverlayView>().GetComponentsInChildren<GAFBakedMovieClip>();
        // Five ghost clips, one for each of the five holders RegisterHalloweenOverlays wires.
        Assert.Equal(5, ghosts.Length);
        Assert.All(ghosts, ghost => Assert.Equal("Midground", ghost.settings.spriteLayerName));
        // No halloween-treehouse prefab is registered, so the Treehouse scene gets nothing this
        // season.
        Assert.Null(UnityEngine.Object.FindObjectOfType<SeasonalTreehouse>());
    }

    [Theory]
    [InlineData(10, 19, "")]
    [InlineData(11, 2, "halloween")]
    [InlineData(11, 3, "")]
    [InlineData(12, 1, "twistmas")]
    public void TheSeasonIsPickedByTheServerDateWithBothEndsIncluded(int month, int day, string season)
    {
        StartOn(month, day);

        // The four cases pin the edges: October 19 is before Halloween, November 2 is its last day
        // and November 3 is past it, and December 1 starts Twistmas. A null SeasonID counts as no
        // season.
        Assert.Equal(season, SeasonalEventManager.Instance.SeasonID ?? "");
        // Out of season the check looks for "shared_", which must not be in the permanent bundles.
        Assert.Equal(season != "", Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles.Contains("shared_" + season));
        // Only the bootstrap has run, so the season is picked but not yet active.
        Assert.False(SeasonalEventManager.Instance.IsSeasonActive);
    }

    [Fact]
    public void OutOfSeasonTheLastSeasonIsForgottenAndNothingIsReplaced()
    {
        // A December run persists twistmas as the current season; the restart then starts a June
        // run with that key still saved.
        StartOn(12, 10);
        LoadSeasonContent();
        GameHost.Restart();

        StartOn(6, 15);
        LoadSeasonContent();

        SeasonalEventManager seasons = SeasonalEventManager.Instance;
        Assert.False(seasons.IsSeasonActive);
        // Out of season the saved key is cleared to an empty string rather than kept.
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT));
        GameObject prefab = Engine.CreatePrefab("BusterTalk");
        // Each replacement hook returns its input unchanged: the same prefab object, the same
        // scene name, and a daily reward multiplier of 1.
        Assert.Same(prefab, seasons.GetReplacementPrefab(prefab));
        Assert.Equal("Treehouse", seasons.GetReplacementSceneName("Treehouse"));
        Assert.Equal(1, seasons.GetDailyRewardMultiplier());
        // The tutorials config is still served with its normal content when no season is loaded.
        Assert.Contains("\"tutorials\"", Singleton<AssetBundleLibrary>.Instance.GetConfigText("tutorials"));
    }

    // The shared_twistmas prefab the Treehouse scene gets: the house and hall entrance overlays, the hall holding the tree
    private static void RegisterTwistmasTreehouse()
    {
        // The prefab is registered as twistmas-treehouse in shared_twistmas. Set wires the
        // components' fields by name, so the field names must match the component classes.
        Prefab("shared_twistmas", "twistmas-treehouse", prefab =>
        {
            SeasonalTreehouse treehouse = prefab.AddComponent<SeasonalTreehouse>();
            Set(treehouse, "_houseOverlay", Child(prefab, "HouseOverlay", false));
            GameObject hall = Child(prefab, "HallEntranceOverlay", false);
            Set(treehouse, "_hallEntranceOverlay", hall);
            // The hall canvas holds the gifts view and the tree that the tests look up by name.
            GameObject canvas = Child(hall, "Twistmas_6_Hub_Canvas");
            TwistmasHallView hallView = canvas.AddComponent<TwistmasHallView>();
            Set(hallView, "_canvasRenderer", canvas.AddComponent<Canvas>());
            Set(hallView, "_twistmasGiftsView", TwistmasGifts(canvas));
            GameObject treeObject = Child(canvas, "TwistmasTree");
            TwistmasTreeItem tree = treeObject.AddComponent<TwistmasTreeItem>();
            Set(hallView, "_twistmasTreeItem", tree);
            Set(tree, "_button", Add<Button>(treeObject, "TreeButton"));
            // Three bauble targets but only two sprites, so at least one target can stay empty, as
            // the first test expects.
            SpriteRenderer[] targets = new SpriteRenderer[3];
            for (int i = 0; i < targets.Length; i++) targets[i] = Child(treeObject, "Bauble" + i, false).AddComponent<SpriteRenderer>();
            Set(tree, "_baubleTargets", targets);
            Set(tree, "_baubleSprites", new[] { new Sprite { name = "bauble_001" }, new Sprite { name = "bauble_002" } });
        });
    }

    // The hall's gifts: the potions gift (its award controller spawning the PotionGift prefab) and the member gift
    // (its award controller walking the moshling off past the leave point)
    private static TwistmasGiftsView TwistmasGifts(GameObject canvas)
    {
        // The two gift buttons are named NonMemberGift and MemberGift because the gifts test finds
        // them by those names.
        GameObject giftsObject = Child(canvas, "Gifts");
        TwistmasGiftsView gifts = giftsObject.AddComponent<TwistmasGiftsView>();
        Button potionsGift = Add<Button>(giftsObject, "NonMemberGift");
        Button memberGift = Add<Button>(giftsObject, "MemberGift");
        Set(gifts, "_nonMemberGift", potionsGift);
        Set(gifts, "_memberGift", memberGift);
        Set(gifts, "_memberGiftImg", Child(memberGift.gameObject, "Image").AddComponent<SpriteRenderer>());
        Set(gifts, "_nonMemberGiftOffLineImg1", Child(potionsGift.gameObject, "Image1").AddComponent<SpriteRenderer>());
        Set(gifts, "_nonMemberGiftOffLineImg2", Child(potionsGift.gameObject, "Image2").AddComponent<SpriteRenderer>());
        Set(gifts, "_memberGiftOffLineIcon", Child(memberGift.gameObject, "OffLine", false));
        Set(gifts, "_nonMemberGiftOffLineIcon", Child(potionsGift.gameObject, "OffLine", false));

        // The potions award controller sits on the potions gift's own object, sharing it with the
        // button.
        PotionsGiftAwardController potions = potionsGift.gameObject.AddComponent<PotionsGiftAwardController>();
        Set(potions, "_giftAnimator", potionsGift.gameObject.AddComponent<Animator>());
        Set(potions, "_potionsSpawnContainer", Child(potionsGift.gameObject, "Potions"));
        // The PotionGift prefab is the one the potions award controller is given to spawn into the
        // Potions container.
        GameObject potionPrefab = Engine.CreatePrefab("PotionGift");
        PotionGift potionGift = potionPrefab.AddComponent<PotionGift>();
        Set(potionGift, "_spriteRenderer", potionPrefab.AddComponent<SpriteRenderer>());
        Set(potionGift, "_animator", potionPrefab.AddComponent<Animator>());
        Set(potions, "_potionGiftPrefab", potionGift);
        Set(gifts, "_potionsGiftAwardController", potions);

        GameObject memberAward = Child(giftsObject, "MemberGiftAward");
        // The member award lives on its own MemberGiftAward object, but its gift object and
        // sparkle animator are the member gift button's.
        MoshlingGiftAwardController moshling = memberAward.AddComponent<MoshlingGiftAwardController>();
        Set(moshling, "_moshlingGift", memberGift.gameObject);
        Set(moshling, "_moshlingSpawnContainer", Child(memberAward, "Moshling"));
        Set(moshling, "_leaveScreenPosition", Child(memberAward, "LeavePoint").transform);
        Set(moshling, "_sparkleGiftAnimator", memberGift.gameObject.AddComponent<Animator>());
        Set(gifts, "_moshlingGiftAwardController", moshling);
        return gifts;
    }

    // The shared_halloween prefabs the Map and Arcade scenes get, with the holders their animations hang from
    private static void RegisterHalloweenOverlays()
    {
        // The map overlay wires only the spider holders; the arcade overlay below gets its five
        // ghost holders.
        Prefab("shared_halloween", "halloween-map", prefab =>
            Set(prefab.AddComponent<MapHalloweenOverlayView>(), "_spiderHolders", Child(prefab, "Spiders", false)));
        Prefab("shared_halloween", "halloween-arcade", prefab =>
        {
            ArcadeHalloweenOverlayView view = prefab.AddComponent<ArcadeHalloweenOverlayView>();
            // Each holder child is named after the field it fills, so the loop sets one field per
            // name.
            foreach (string holder in new[] { "_ghostHolders_1", "_ghostHolders_2", "_ghostHolders_3", "_ghostHolders_4", "_ghostHolders_2_bis" })
                Set(view, holder, Child(prefab, holder, false));
        });
    }
}
