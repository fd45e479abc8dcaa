// Daily wheel: the day's prizes parsed from the wheel config, a spin of the game's own wheel popup giving
// the prize it stops on, one daily spin a day by the server's date.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class DailyWheelTests : System.IDisposable
{
    /// <summary>
    /// The game started by the running test; OpenWheel puts the wheel popup on this game's canvas.
    /// </summary>
    private GameController _game;

    // a day outside the seasons, when the wheel reads shared_configs/dailyrewards
    private static readonly System.DateTime OrdinaryDay = new System.DateTime(2026, 6, 15, 12, 0, 0, System.DateTimeKind.Utc);

    public DailyWheelTests()
    {
        // Each test starts on a fresh save with the server's clock fixed at OrdinaryDay, so the
        // day's prizes and the seasonal event are the same on every run.
        GameHost.FreshStart();
        GameHost.Server.Time = OrdinaryDay;
    }

    // the server's clock back to the real one for the tests that follow
    public void Dispose()
    {
        GameHost.Server.Time = null;
    }

    [Fact]
    public void TheMapsWheelGivesThePrizeItStopsOnOnceADay()
    {
        // The prefab is registered before the game starts, so the wheel button can load it from
        // shared_dailywheel.
        RegisterWheelPrefab();
        _game = GameScene.Start(ShopMapTests.ReturningPlayerWithTheMap);
        MapScene.Open();
        GameModel gameModel = _game.GameModel;
        int items = ItemCount(gameModel);
        int rox = gameModel.CurrencyModelRox.totalCurrency;

        Button wheelButton = MapScene.Button("Wheel");
        Assert.True(wheelButton.gameObject.activeSelf);
        wheelButton.onClick.Invoke();
        // While the wheel is open, the map's Settings button is disabled.
        Assert.False(MapScene.Button("Settings").interactable);
        string roxWon = SpinAndClose(_game.GetPopUpConstantRatioCanvas().GetComponentInChildren<DailyWheelPlayAreaController>());

        Assert.Empty(Object.FindObjectsOfType<DailyWheelPlayAreaController>());
        Assert.False(wheelButton.gameObject.activeSelf);
        Assert.True(MapScene.Button("Settings").interactable);
        // The prize is either rox, whose amount the winning panel shows, or one item. Rox adds the
        // shown amount and leaves the item count unchanged; an item adds one and leaves the rox
        // unchanged.
        if (roxWon != null)
        {
            Assert.Equal(rox + int.Parse(roxWon), gameModel.CurrencyModelRox.totalCurrency);
            Assert.Equal(items, ItemCount(gameModel));
        }
        else
        {
            Assert.Equal(rox, gameModel.CurrencyModelRox.totalCurrency);
            Assert.Equal(items + 1, ItemCount(gameModel));
        }

        // back on the map the same day, no wheel; the next day, the wheel again
        Assert.False(ReturnToMap().gameObject.activeSelf);
        // The server's clock is moved one day on, and a refresh is needed before the game sees the
        // new date.
        GameHost.Server.Time = OrdinaryDay.AddDays(1);
        RefreshServerTime();
        Assert.True(ReturnToMap().gameObject.activeSelf);
    }

    private static Button ReturnToMap()
    {
        // Loading the Map play area again rebuilds the map, so its wheel button shows whether
        // today's spin has been used.
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Map", null));
        MapScene.Open();
        return MapScene.Button("Wheel");
    }

    [Fact]
    public void AMemberWinsAFreeSpoonOnTheDailySpinThenWaitsAWeek()
    {
        // IS_MEMBER is saved inside the game's start, before the model reads it, so the player
        // counts as a member.
        GameModel gameModel = StartGame(() => PersistanceSystem.PersistData(PersistanceKey.IS_MEMBER, "true"));

        SpinAndClose(OpenWheel(gameModel));

        Assert.Equal(1, gameModel.CurrencyModelSpoons.totalCurrency);
        // The next free spoon date is DAYS_UNTIL_FREE_SPOONS days after the current server date,
        // saved as a short date string.
        Assert.Equal(DateTimeController.ServerTime.AddDays(DailyWheelPlayAreaController.DAYS_UNTIL_FREE_SPOONS).ToShortDateString(),
            PersistanceSystem.GetValueFor(PersistanceKey.MEMBER_FREE_SPOON_DATE));

        // a bonus spin the same day gives no spoon and leaves the daily calendar as it is
        string nextSpin = PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DATE);
        // This second spin comes from opening the wheel directly, not from the daily calendar.
        SpinAndClose(OpenWheel(gameModel));
        Assert.Equal(1, gameModel.CurrencyModelSpoons.totalCurrency);
        Assert.Equal(nextSpin, PersistanceSystem.GetValueFor(PersistanceKey.DAILY_WHEEL_DATE));
    }

    [Fact]
    public void ConsecutiveDaysLightTheBulbsAndAMissedDayStartsTheRunAgain()
    {
        GameModel gameModel = StartGame();
        // Across four days in a row, the lit bulbs go 1, 2, 3 and then back to 1, which is day % 3
        // + 1. On day 3 that gives 3 % 3 + 1 = 1, and the last spin day saved is day % 3, so 0.
        for (int day = 0; day < 4; day++)
        {
            DailyWheelPlayAreaController wheel = OpenWheel(gameModel);
            WheelLightBulbView[] bulbs = wheel.GetComponentsInChildren<WheelLightBulbView>();
            // A bulb counts as lit when its sprite is the one named "on", the _lightOn sprite the
            // prefab gives it.
            Assert.Equal(day % 3 + 1, bulbs.Count(bulb => bulb.GetComponent<SpriteRenderer>().sprite.name == "on"));
            SpinAndClose(wheel);
            Assert.Equal(day % 3, WheelDateTimeController.GetLastSpinDay());
            // Each following day is one day after the current server time, refreshed so the wheel
            // sees it.
            GameHost.Server.Time = DateTimeController.ServerTime.AddDays(1);
            RefreshServerTime();
        }

        // Jumping two days skips one, so the three-day run starts again at 0.
        GameHost.Server.Time = DateTimeController.ServerTime.AddDays(2);
        RefreshServerTime();
        Assert.Equal(0, WheelDateTimeController.GetCurrentDay(3, true));
    }

    [Fact]
    public void TheDaysOddsAddUpAndTheSubscribersRingOpensAtItsMonstarLevel()
    {
        GameModel gameModel = StartGame();
        // Parsed on a fresh save, the wheel's second tier is closed, and the config gives three
        // days of odds.
        WheelData wheel = WheelDataParser.Parse(gameModel);
        Assert.False(wheel.isSecondTierOpen);
        Assert.Equal(3, wheel.daysRewardsList.Count);
        List<WheelFirstPourcentageData> firstDay = wheel.daysRewardsList[0];
        // The first day's two odds bands start at 1 and 61; the second ends at 100, as does the
        // last breakdown inside it.
        Assert.Equal(new[] { 1, 61 }, firstDay.Select(odds => odds.minFirstPourcentage));
        Assert.Equal(100, firstDay[1].maxFirstPourcentage);
        Assert.Equal(100, firstDay[1].breakdownList.Last().maxPourcentage);
        Assert.Equal(ItemType.DECORATION, firstDay[1].breakdownList[2].prize.itemType);
        // The third breakdown of that band gives a decoration, and its subscriber prize has rarity
        // UTLRA_RARE.
        Assert.Equal(ItemRarety.UTLRA_RARE, firstDay[1].breakdownList[2].suscriberPrize.rarety);

        // Adding exactly the points for the unlock level opens the second tier, and the first
        // day's bands then end at 50 and 100.
        gameModel.MonstarModel.AddMonstars(gameModel.MonstarModel.GetMonstarPointsForLevel(wheel.monstarUnlockLevel));
        wheel = WheelDataParser.Parse(gameModel);
        Assert.True(wheel.isSecondTierOpen);
        Assert.Equal(new[] { 50, 100 }, wheel.daysRewardsList[0].Select(odds => odds.maxFirstPourcentage));

        DailyWheelPlayAreaController opened = OpenWheel(gameModel);
        // On the opened wheel the lock is hidden, and HAS_SEEN_UNLOCKED_WHEEL is saved as "true".
        Assert.False(opened.transform.Find("Wheel/SubscribersSection/Locked").gameObject.activeSelf);
        Assert.Equal("true", PersistanceSystem.GetValueFor(PersistanceKey.HAS_SEEN_UNLOCKED_WHEEL));
    }

    [Fact]
    public void DuringTwistmasTheWheelOffersTheTwistmasPrizes()
    {
        // The clock is moved into the twistmas season, before the game starts, so the seasonal
        // event is picked up.
        GameHost.Server.Time = new System.DateTime(2026, 12, 15, 12, 0, 0, System.DateTimeKind.Utc);
        GameModel gameModel = StartGame();
        Assert.Equal("twistmas", SeasonalEventManager.Instance.GetEventName());

        DailyWheelPlayAreaController wheel = OpenWheel(gameModel);
        // Rox amounts are read only from the normal panels that show a rox prize; every one of
        // them must be 25 or 50.
        List<string> roxPrizes = wheel.GetComponentsInChildren<WheelPanelView>()
            .Where(panel => panel.name.StartsWith("NormalPanel") && panel.transform.Find("RoxPrize").gameObject.activeSelf)
            .Select(panel => panel.transform.Find("RoxPrize/Amount").GetComponent<Text>().text).ToList();
        Assert.NotEmpty(roxPrizes);
        Assert.All(roxPrizes, amount => Assert.Contains(amount, new[] { "25", "50" }));
    }

    private GameModel StartGame(System.Action beforeTheGame = null)
    {
        RegisterWheelPrefab();
        // The extra setup runs inside the game's start, after the returning player is prepared, so
        // anything it saves is in place when the game loads.
        _game = GameScene.Start(() =>
        {
            GameScene.ReturningPlayer();
            if (beforeTheGame != null) beforeTheGame();
        });
        // Waiting for the sanctuary play area ensures the game has loaded before the wheel's
        // bundle is requested.
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        bool loaded = false;
        // The wheel's bundle is loaded here, because OpenWheel takes the prefab straight from the
        // library without loading anything.
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES, new List<string> { "shared_dailywheel" }, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 200));
        return _game.GameModel;
    }

    private static void RefreshServerTime()
    {
        bool done = false;
        // Refresh fetches the server time again; the test waits for its callback before relying on
        // the new date.
        DateTimeController.Refresh(() => done = true);
        Assert.True(Engine.RunUntil(() => done, 200));
    }

    private static int ItemCount(GameModel gameModel)
    {
        InventoryModel inventory = gameModel.InventoryModel;
        // An item listed under several types is counted once through Distinct, then quantities are
        // summed, so the total is owned units rather than list entries.
        return inventory.items.Values.SelectMany(list => list).Distinct().Sum(item => inventory.ItemQuantity(item));
    }

    /// <summary>The wheel popup, loaded from its bundle and set up as the map's wheel button does.</summary>
    private DailyWheelPlayAreaController OpenWheel(GameModel gameModel, System.Action onComplete = null)
    {
        Canvas canvas = _game.GetPopUpConstantRatioCanvas();
        GameObject prefab = Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_dailywheel", "dailywheelsystem");
        // The prefab is instantiated under the popup canvas.
        DailyWheelPlayAreaController wheel = Object.Instantiate(prefab.GetComponent<DailyWheelPlayAreaController>(), canvas.transform);
        // Init is given the model and the optional onComplete callback.
        wheel.Init(gameModel, onComplete);
        return wheel;
    }

    /// <summary>Spins the wheel and closes it once it stops; returns the rox the player's panel it stopped on (the
    /// one that blinks) shows, null for an item.</summary>
    private static string SpinAndClose(DailyWheelPlayAreaController wheel)
    {
        Button close = wheel.transform.Find("CloseButton").GetComponent<Button>();
        // The close button stays hidden until the wheel stops, so its appearing marks the end of
        // the spin.
        Assert.False(close.gameObject.activeSelf);
        wheel.transform.Find("SpinButton").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => close.gameObject.activeSelf, 400));
        // The winning panel is the one normal panel whose background is tinted 227, 255, 60;
        // Single fails if no panel or several panels carry that tint.
        WheelPanelView won = wheel.GetComponentsInChildren<WheelPanelView>().Single(panel =>
            panel.name.StartsWith("NormalPanel") && panel.transform.Find("Background").GetComponent<SpriteRenderer>().color == new Color(227f / 255f, 1f, 60f / 255f));
        string rox = won.transform.Find("RoxPrize").gameObject.activeSelf ? won.transform.Find("RoxPrize/Amount").GetComponent<Text>().text : null;
        close.onClick.Invoke();
        // After Close, 30 frames let the popup finish closing before the caller checks the prize
        // and the map.
        Engine.Run(30);
        return rox;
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
            // Each of the three bulbs starts with the "off" sprite, which also serves as its off
            // sprite; "on" is the lit sprite the bulb test looks for.
            for (int i = 0; i < 3; i++)
            {
                GameObject bulb = Child(wheel, "Bulb" + i, false);
                WheelLightBulbView bulbView = bulb.AddComponent<WheelLightBulbView>();
                SpriteRenderer light = bulb.AddComponent<SpriteRenderer>();
                light.sprite = TreehouseRoomScene.Placeholder("off");
                Set(bulbView, "_lightBulb", light);
                Set(bulbView, "_lightOn", TreehouseRoomScene.Placeholder("on"));
                Set(bulbView, "_lightOff", light.sprite);
                bulbs.Add(bulbView);
            }
            Set(view, "_lightBulbViews", bulbs);
            Set(view, "_wheelRoot", wheelRoot);
            GameObject section = Child(wheel, "SubscribersSection");
            GameObject locked = Child(section, "Locked");
            GameObject badge = Child(locked, "Badge");
            Set(badge.AddComponent<MonstarsLockIcon>(), "_levelLabel", Add<TMPro.TextMeshProUGUI>(badge, "Level"));
            // The lock and the subscribers' section start hidden.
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

    private static List<WheelPanelView> Panels(GameObject wheelRoot, string name)
    {
        List<WheelPanelView> panels = new List<WheelPanelView>();
        // Each ring has eight panels, each with a background SpriteRenderer (the one SpinAndClose
        // checks for the blink tint), a rox prize with its amount label, and an item prize with
        // its image.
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
