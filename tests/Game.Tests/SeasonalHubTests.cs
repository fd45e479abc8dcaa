using System;
using System.Collections.Generic;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class SeasonalHubTests : IDisposable
{
    public SeasonalHubTests()
    {
        GameHost.FreshStart();
    }

    public void Dispose()
    {
        GameHost.Server.Time = null;
    }

    /// <summary>The start on a server date of this year, up to the bootstrap's SeasonalEventComponent.</summary>
    private static void StartOn(int month, int day)
    {
        GameHost.Server.Time = new DateTime(DateTime.Now.Year, month, day, 12, 0, 0, DateTimeKind.Utc);
        GameHost.BootstrapBehindTheLicence();
    }

    /// <summary>What the Game scene does next: PlayAreaController loads the permanent bundles (the season's among
    /// them), then GameController.InitGameController starts the season's content.</summary>
    private static void LoadSeasonContent()
    {
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES,
            Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 400));
        SeasonalEventManager.Instance.InitComponents(new GameModel());
    }

    private class Recorder : IEventListener
    {
        public readonly List<IEvent> events = new List<IEvent>();
        public bool HandleEvent(IEvent evt) { events.Add(evt); return true; }
    }

    [Fact]
    public void TwistmasInDecemberBringsItsTreehouseHubWhoseOverlaysFollowTheRoomAndWhoseTreeOpensTheGame()
    {
        StartOn(12, 10);
        PersistanceSystem.PersistData(PersistanceKey.TWISTMAS_TREE, "0,2:2,1");
        RegisterTwistmasTreehouse();
        LoadSeasonContent();

        Assert.True(SeasonalEventManager.Instance.IsSeasonActive);
        Assert.Equal("twistmas", SeasonalEventManager.Instance.GetEventName());
        Assert.Equal("twistmas", PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT));

        SeasonalEventManager.Instance.CreateScenePrefab("Treehouse");
        Engine.Step();
        SeasonalTreehouse treehouse = UnityEngine.Object.FindObjectOfType<SeasonalTreehouse>();
        GameObject house = treehouse.transform.Find("HouseOverlay").gameObject;
        GameObject hall = treehouse.transform.Find("HallEntranceOverlay").gameObject;
        Assert.True(house.activeSelf && !hall.activeSelf);

        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.ENTRANCE_HALL));
        Assert.True(hall.activeSelf && !house.activeSelf);

        // The hall's tree, as TwistmasHallView sets it up: the baubles the player hung, and a tap opens the tree game
        TwistmasTreeItem tree = hall.GetComponentInChildren<TwistmasTreeItem>(true);
        tree.Init();
        SpriteRenderer[] baubles = tree.GetComponentsInChildren<SpriteRenderer>(true);
        Assert.Equal(new[] { "bauble_002", null, "bauble_001" }, Array.ConvertAll(baubles, b => b.sprite == null ? null : b.sprite.name));
        Recorder recorder = new Recorder();
        EventManager.Instance.AddListener(recorder, typeof(LoadPlayAreaEvent).ToString());
        tree.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.Equal("TwistmasTree", ((LoadPlayAreaEvent)Assert.Single(recorder.events)).sceneName);

        EventManager.Instance.TriggerEvent(new TreehouseTapOnRoomEvent(TreehouseRoomType.KITCHEN));
        Assert.False(hall.activeSelf || house.activeSelf);
        EventManager.Instance.TriggerEvent(new ExitRoomEvent());
        Assert.True(house.activeSelf && !hall.activeSelf);
    }

    [Fact]
    public void HalloweenOverlaysHangTheirGhostsAndSpiderFromTheSeasonBundle()
    {
        StartOn(10, 20);
        RegisterHalloweenOverlays();
        LoadSeasonContent();
        Assert.Equal("halloween", SeasonalEventManager.Instance.SeasonID);

        GameObject map = new GameObject("Map");
        SeasonalEventManager.Instance.CreateScenePrefab("Map");
        SeasonalEventManager.Instance.CreateScenePrefab("Arcade");
        SeasonalEventManager.Instance.CreateScenePrefab("Treehouse");
        Engine.Step();

        GAFBakedMovieClip spider = map.GetComponentInChildren<MapHalloweenOverlayView>().GetComponentInChildren<GAFBakedMovieClip>();
        Assert.Equal("Foreground", spider.settings.spriteLayerName);
        Assert.Equal(20, spider.settings.spriteLayerValue);
        GAFBakedMovieClip[] ghosts = UnityEngine.Object.FindObjectOfType<ArcadeHalloweenOverlayView>().GetComponentsInChildren<GAFBakedMovieClip>();
        Assert.Equal(5, ghosts.Length);
        Assert.All(ghosts, ghost => Assert.Equal("Midground", ghost.settings.spriteLayerName));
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

        Assert.Equal(season, SeasonalEventManager.Instance.SeasonID ?? "");
        Assert.Equal(season != "", Singleton<AssetBundleLibrary>.Instance.scenesPermanentBundles.Contains("shared_" + season));
        Assert.False(SeasonalEventManager.Instance.IsSeasonActive);
    }

    [Fact]
    public void OutOfSeasonTheLastSeasonIsForgottenAndNothingIsReplaced()
    {
        StartOn(12, 10);
        LoadSeasonContent();
        GameHost.Restart();

        StartOn(6, 15);
        LoadSeasonContent();

        SeasonalEventManager seasons = SeasonalEventManager.Instance;
        Assert.False(seasons.IsSeasonActive);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.CURRENT_SEASONAL_EVENT));
        GameObject prefab = Engine.CreatePrefab("BusterTalk");
        Assert.Same(prefab, seasons.GetReplacementPrefab(prefab));
        Assert.Equal("Treehouse", seasons.GetReplacementSceneName("Treehouse"));
        Assert.Equal(1, seasons.GetDailyRewardMultiplier());
        Assert.Contains("\"tutorials\"", Singleton<AssetBundleLibrary>.Instance.GetConfigText("tutorials"));
    }

    // The shared_twistmas prefab the Treehouse scene gets: the house and hall entrance overlays, the hall holding the tree
    private static void RegisterTwistmasTreehouse()
    {
        Prefab("shared_twistmas", "twistmas-treehouse", prefab =>
        {
            SeasonalTreehouse treehouse = prefab.AddComponent<SeasonalTreehouse>();
            Set(treehouse, "_houseOverlay", Child(prefab, "HouseOverlay", false));
            GameObject hall = Child(prefab, "HallEntranceOverlay", false);
            Set(treehouse, "_hallEntranceOverlay", hall);
            GameObject treeObject = Child(hall, "TwistmasTree");
            TwistmasTreeItem tree = treeObject.AddComponent<TwistmasTreeItem>();
            Set(tree, "_button", Add<Button>(treeObject, "TreeButton"));
            SpriteRenderer[] targets = new SpriteRenderer[3];
            for (int i = 0; i < targets.Length; i++) targets[i] = Child(treeObject, "Bauble" + i, false).AddComponent<SpriteRenderer>();
            Set(tree, "_baubleTargets", targets);
            Set(tree, "_baubleSprites", new[] { new Sprite { name = "bauble_001" }, new Sprite { name = "bauble_002" } });
        });
    }

    // The shared_halloween prefabs the Map and Arcade scenes get, with the holders their animations hang from
    private static void RegisterHalloweenOverlays()
    {
        Prefab("shared_halloween", "halloween-map", prefab =>
            Set(prefab.AddComponent<MapHalloweenOverlayView>(), "_spiderHolders", Child(prefab, "Spiders", false)));
        Prefab("shared_halloween", "halloween-arcade", prefab =>
        {
            ArcadeHalloweenOverlayView view = prefab.AddComponent<ArcadeHalloweenOverlayView>();
            foreach (string holder in new[] { "_ghostHolders_1", "_ghostHolders_2", "_ghostHolders_3", "_ghostHolders_4", "_ghostHolders_2_bis" })
                Set(view, holder, Child(prefab, holder, false));
        });
    }
}
