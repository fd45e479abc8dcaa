// Daily wheel (job 27): the day's prizes parsed from the wheel config, a spin of the game's own wheel popup giving
// the prize it stops on, one daily spin a day by the server's date.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class DailyWheelTests
{
    private readonly List<AwardRoxEvent> _roxAwards = new List<AwardRoxEvent>();

    public DailyWheelTests()
    {
        GameHost.FreshStart();
    }

    private class RoxAwards : IEventListener
    {
        private readonly List<AwardRoxEvent> _awards;
        public RoxAwards(List<AwardRoxEvent> awards) { _awards = awards; }
        public bool HandleEvent(IEvent evt) { _awards.Add((AwardRoxEvent)evt); return true; }
    }

    [Fact]
    public void ASpinGivesThePrizeTheWheelStopsOnOnceADay()
    {
        GameModel gameModel = StartGame();
        Assert.True(WheelDateTimeController.IsTimeToShowWheel());
        int items = ItemCount(gameModel);

        bool closed = false;
        SpinAndClose(OpenWheel(gameModel, () => closed = true));

        Assert.True(closed);
        Assert.Empty(Object.FindObjectsOfType<DailyWheelPlayAreaController>());
        int roxWon = _roxAwards.Sum(award => award.amount);
        int itemsWon = ItemCount(gameModel) - items;
        Assert.True(roxWon > 0 ^ itemsWon == 1, "rox " + roxWon + ", items " + itemsWon);
        Assert.False(WheelDateTimeController.IsTimeToShowWheel());
        Assert.Equal(0, WheelDateTimeController.GetLastSpinDay());

        GameHost.Server.Time = DateTimeController.ServerTime.AddDays(1);
        RefreshServerTime();
        Assert.True(WheelDateTimeController.IsTimeToShowWheel());
    }

    [Fact]
    public void AMemberWinsAFreeSpoonOnTheDailySpinThenWaitsAWeek()
    {
        GameModel gameModel = StartGame(() => PersistanceSystem.PersistData(PersistanceKey.IS_MEMBER, "true"));

        SpinAndClose(OpenWheel(gameModel));

        Assert.Equal(1, gameModel.CurrencyModelSpoons.totalCurrency);
        Assert.Empty(_roxAwards);
        Assert.Equal(DateTimeController.ServerTime.AddDays(DailyWheelPlayAreaController.DAYS_UNTIL_FREE_SPOONS).ToShortDateString(),
            PersistanceSystem.GetValueFor(PersistanceKey.MEMBER_FREE_SPOON_DATE));

        // a bonus spin the same day gives no spoon and leaves the daily calendar as it is
        string nextSpin = PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DATE);
        SpinAndClose(OpenWheel(gameModel));
        Assert.Equal(1, gameModel.CurrencyModelSpoons.totalCurrency);
        Assert.Equal(nextSpin, PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DATE));
    }

    [Fact]
    public void ConsecutiveDaysLightTheBulbsAndAMissedDayStartsTheRunAgain()
    {
        GameModel gameModel = StartGame();
        for (int day = 0; day < 4; day++)
        {
            DailyWheelPlayAreaController wheel = OpenWheel(gameModel);
            WheelLightBulbView[] bulbs = wheel.GetComponentsInChildren<WheelLightBulbView>();
            Assert.Equal(day % 3 + 1, bulbs.Count(bulb => bulb.GetComponent<SpriteRenderer>().sprite.name == "on"));
            SpinAndClose(wheel);
            Assert.Equal(day % 3, WheelDateTimeController.GetLastSpinDay());
            GameHost.Server.Time = DateTimeController.ServerTime.AddDays(1);
            RefreshServerTime();
        }

        GameHost.Server.Time = DateTimeController.ServerTime.AddDays(2);
        RefreshServerTime();
        Assert.Equal(0, WheelDateTimeController.GetCurrentDay(3, true));
    }

    [Fact]
    public void TheDaysOddsAddUpAndTheSubscribersRingOpensAtItsMonstarLevel()
    {
        GameModel gameModel = StartGame();
        WheelData wheel = WheelDataParser.Parse(gameModel);
        Assert.False(wheel.isSecondTierOpen);
        Assert.Equal(3, wheel.daysRewardsList.Count);
        List<WheelFirstPourcentageData> firstDay = wheel.daysRewardsList[0];
        Assert.Equal(new[] { 1, 61 }, firstDay.Select(odds => odds.minFirstPourcentage));
        Assert.Equal(100, firstDay[1].maxFirstPourcentage);
        Assert.Equal(100, firstDay[1].breakdownList.Last().maxPourcentage);
        Assert.Equal(ItemType.DECORATION, firstDay[1].breakdownList[2].prize.itemType);
        Assert.Equal(ItemRarety.UTLRA_RARE, firstDay[1].breakdownList[2].suscriberPrize.rarety);

        gameModel.MonstarModel.AddMonstars(gameModel.MonstarModel.GetMonstarPointsForLevel(wheel.monstarUnlockLevel));
        wheel = WheelDataParser.Parse(gameModel);
        Assert.True(wheel.isSecondTierOpen);
        Assert.Equal(new[] { 50, 100 }, wheel.daysRewardsList[0].Select(odds => odds.maxFirstPourcentage));

        DailyWheelPlayAreaController opened = OpenWheel(gameModel);
        Assert.False(opened.transform.Find("Wheel/SubscribersSection/Locked").gameObject.activeSelf);
        Assert.Equal("true", PersistanceSystem.GetValueFor(PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL));
    }

    private GameModel StartGame(System.Action beforeTheModel = null)
    {
        GameHost.BootstrapBehindTheLicence();
        RegisterWheelPrefab();
        if (beforeTheModel != null) beforeTheModel();
        GameModel gameModel = new GameModel();
        bool loaded = false;
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES, new List<string> { "shared_dailywheel" }, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 200));
        Singleton<EventManager>.Instance.AddListener(new RoxAwards(_roxAwards), typeof(AwardRoxEvent).ToString());
        return gameModel;
    }

    private static void RefreshServerTime()
    {
        bool done = false;
        DateTimeController.Refresh(() => done = true);
        Assert.True(Engine.RunUntil(() => done, 200));
    }

    private static int ItemCount(GameModel gameModel)
    {
        InventoryModel inventory = gameModel.InventoryModel;
        return inventory.items.Values.SelectMany(list => list).Distinct().Sum(item => inventory.ItemQuantity(item));
    }

    /// <summary>The wheel popup, loaded from its bundle and set up as the map's wheel button does.</summary>
    private static DailyWheelPlayAreaController OpenWheel(GameModel gameModel, System.Action onComplete = null)
    {
        GameObject canvas = Root("PopUpCanvas", true);
        canvas.AddComponent<Canvas>();
        Activate(canvas);
        GameObject prefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_dailywheel", "dailywheelsystem");
        DailyWheelPlayAreaController wheel = Object.Instantiate(prefab.GetComponent<DailyWheelPlayAreaController>(), canvas.transform);
        wheel.Init(gameModel, onComplete);
        return wheel;
    }

    private static void SpinAndClose(DailyWheelPlayAreaController wheel)
    {
        Button close = wheel.transform.Find("CloseButton").GetComponent<Button>();
        Assert.False(close.gameObject.activeSelf);
        wheel.transform.Find("SpinButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => close.gameObject.activeSelf, 400));
        close.onClick.Invoke();
        Engine.Run(30);
    }

    /// <summary>The "DailyWheelSystem" prefab of the bundle "shared_dailywheel": two rings of eight panels, three
    /// bulbs, the subscribers' section with its lock badge, the spin and close buttons.</summary>
    private static void RegisterWheelPrefab()
    {
        Prefab("shared_dailywheel", "DailyWheelSystem", root =>
        {
            DailyWheelPlayAreaController controller = root.AddComponent<DailyWheelPlayAreaController>();
            GameObject wheel = Child(root, "Wheel", false);
            WheelView view = wheel.AddComponent<WheelView>();
            GameObject wheelRoot = Child(wheel, "WheelRoot", false);
            Set(view, "_normalPanelViews", Panels(wheelRoot, "NormalPanel"));
            Set(view, "_suscribersPanelViews", Panels(wheelRoot, "SubscriberPanel"));
            List<WheelLightBulbView> bulbs = new List<WheelLightBulbView>();
            for (int i = 0; i < 3; i++)
            {
                GameObject bulb = Child(wheel, "Bulb" + i, false);
                WheelLightBulbView bulbView = bulb.AddComponent<WheelLightBulbView>();
                SpriteRenderer light = bulb.AddComponent<SpriteRenderer>();
                light.sprite = Bulb("off");
                Set(bulbView, "_lightBulb", light);
                Set(bulbView, "_lightOn", Bulb("on"));
                Set(bulbView, "_lightOff", light.sprite);
                bulbs.Add(bulbView);
            }
            Set(view, "_lightBulbViews", bulbs);
            Set(view, "_wheelRoot", wheelRoot);
            GameObject section = Child(wheel, "SubscribersSection");
            GameObject locked = Child(section, "Locked");
            GameObject badge = Child(locked, "Badge");
            Set(badge.AddComponent<MonstarsLockIcon>(), "_levelLabel", Add<TMPro.TextMeshProUGUI>(badge, "Level"));
            locked.SetActive(false);
            section.SetActive(false);
            Set(view, "_suscribersSection", section);
            Set(view, "_viewerLocked", locked);
            Set(view, "_viewerLockedBadge", badge.GetComponent<MonstarsLockIcon>());
            Set(view, "_wheelAnimator", wheel.AddComponent<Animator>());
            Set(controller, "_wheelView", view);
            Set(controller, "_spinButton", Add<Button>(root, "SpinButton"));
            Set(controller, "_closeButton", Add<Button>(root, "CloseButton"));
        });
    }

    private static Sprite Bulb(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    private static List<WheelPanelView> Panels(GameObject wheelRoot, string name)
    {
        List<WheelPanelView> panels = new List<WheelPanelView>();
        for (int i = 0; i < 8; i++)
        {
            GameObject panel = Child(wheelRoot, name + i, false);
            WheelPanelView panelView = panel.AddComponent<WheelPanelView>();
            Set(panelView, "_panel", Child(panel, "Background", false).AddComponent<SpriteRenderer>());
            GameObject rox = Child(panel, "RoxPrize");
            Set(panelView, "_roxPrize", rox);
            Set(panelView, "_roxAmountLabel", Add<Text>(rox, "Amount"));
            GameObject item = Child(panel, "ItemPrize");
            Set(panelView, "_itemPrize", item);
            Set(panelView, "_itemImage", Add<Image>(item, "Image"));
            panels.Add(panelView);
        }
        return panels;
    }
}
