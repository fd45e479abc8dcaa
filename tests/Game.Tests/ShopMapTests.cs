// Shop, rox trees, map and monstars (jobs 14, 15, 16): the shop scene's items bought with rox, rox picked from the
// map's trees, the map's buttons, the monstar level and the content it locks, all through the Game scene.
using System.Collections.Generic;
using System.Linq;
using GAF.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class ShopMapTests : System.IDisposable
{
    /// <summary>
    /// Every test starts from a fresh host.
    /// </summary>
    public ShopMapTests()
    {
        GameHost.FreshStart();
        // The server clock is pinned to a fixed June noon UTC, so daily state such as ripe rox
        // trees and hidden-egg dates doesn't follow the real clock.
        GameHost.Server.Time = new System.DateTime(2026, 6, 15, 12, 0, 0, System.DateTimeKind.Utc);
    }

    // the server's clock back to the real one for the tests that follow
    public void Dispose()
    {
        GameHost.Server.Time = null;
    }

    /// <summary>
    /// The rox are persisted as a decimal string before the game starts, so the currency model
    /// reads them on load.
    /// </summary>
    private static GameController ReturningPlayerWithRox(int rox)
    {
        GameController game = GameScene.Start(() =>
        {
            GameScene.ReturningPlayer();
            PersistanceSystem.PersistData(PersistanceKey.CURRENCY, rox.ToString());
        });
        // A returning player lands in the Sanctuary, and the helper waits until that play area
        // exists before returning.
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        return game;
    }

    // The shop

    [Fact]
    public void AnItemAndASpoonAreBoughtWithRox()
    {
        // 112 rox: the first shown item costs 5, leaving 107; the single item on tab 1 costs 100,
        // leaving 7.
        GameModel model = ReturningPlayerWithRox(112).GameModel;
        ShopPlayAreaController shop = OpenShop();
        // The first shown item is food index 0; its count is read before buying so the test checks
        // a rise of exactly one.
        ItemModel apple = model.InventoryModel.GetItemModel(ItemType.FOOD, 0);
        int apples = model.InventoryModel.ItemQuantity(apple);

        Buy(ShownItems()[0]);
        Assert.Equal(107, model.CurrencyModelRox.totalCurrency);
        Assert.Equal(apples + 1, model.InventoryModel.ItemQuantity(apple));

        Tab(1).onClick.Invoke();
        ShopItemView spoon = Assert.Single(ShownItems());
        Buy(spoon);
        // The extra frames let the counter label catch up with the new total before its text is
        // read.
        Engine.Run(20);
        Assert.Equal(7, model.CurrencyModelRox.totalCurrency);
        Assert.Equal(1, model.CurrencyModelSpoons.totalCurrency);
        Assert.Equal("7", shop.transform.Find("Counter/Rox").GetComponent<Text>().text);
        // After a restart both currencies are read back from the persisted save, not from the live
        // models.
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
        Assert.Equal("7", PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY));
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.CURRENCY_SPOONS));
    }

    [Fact]
    public void WhatCostsMoreThanTheRoxHeldCannotBeBoughtAndAMonstarLockedItemShowsItsLevel()
    {
        // With 7 rox, only the two 5-rox items can be afforded.
        GameModel model = ReturningPlayerWithRox(7).GameModel;
        ShopPlayAreaController shop = OpenShop();
        ShopItemView[] items = ShownItems();
        Assert.Equal(new[] { "5", "5", "10", "10", "15", "15" }, items.Select(Price));

        // items[2] is Cheese at 10 rox: the popup opens with its name, but Confirm isn't
        // interactable.
        Tap(items[2]);
        Transform popUp = shop.transform.Find("ConfirmationPopUp");
        Assert.True(popUp.gameObject.activeSelf);
        Assert.Equal("Cheese", popUp.Find("Group/Name").GetComponent<Text>().text);
        Assert.False(popUp.Find("Group/Confirm").GetComponent<Button>().interactable);
        popUp.Find("Group/Cancel").GetComponent<Button>().onClick.Invoke();
        // Cancel hides the popup only after the frames run, and no rox are taken.
        Engine.Run(10);
        Assert.False(popUp.gameObject.activeSelf);
        Assert.Equal(7, model.CurrencyModelRox.totalCurrency);

        // Sugar opens at monstar level 2: padlocked for a level 0 player, its tap shows the level to reach
        Assert.True(items[5].transform.Find("Lock").gameObject.activeSelf);
        // Tapping a locked item opens the monstar popup, not the confirmation popup, so the two
        // never show together.
        Tap(items[5]);
        Assert.False(popUp.gameObject.activeSelf);
        MonstarLockedPopUp locked = Object.FindObjectOfType<MonstarLockedPopUp>();
        Assert.Equal("Reach Monstar level 2 to unlock this.", locked.transform.Find("Body").GetComponent<Text>().text);
    }

    [Fact]
    public void OnceASetIsCompletedWithItsSuperMoshlingTheGoldenSpoonPopUpSendsToTheShopsSpoonsTab()
    {
        GameModel model = ReturningPlayerWithRox(150).GameModel;
        bool loaded = false;
        // shared_miscellaneous is loaded first and the prefab is registered after, so the golden
        // spoon popup can be created from that bundle.
        Singleton<AssetBundleManager>.Instance.LoadBundleGroup(AssetBundleType.SCENES, new List<string> { "shared_miscellaneous" }, () => loaded = true);
        Assert.True(Engine.RunUntil(() => loaded, 200));
        Prefab("shared_miscellaneous", "GoldenSpoonsPopUp", BuildGoldenSpoonPopUp);

        // Before the set is complete the event opens no popup.
        Singleton<EventManager>.Instance.TriggerEvent(new ShowSpoonsPopupEvent(false));
        Assert.Null(Object.FindObjectOfType<GoldenSpoonPopup>());

        // the Puppies hatched, Super Snoodle with them
        foreach (int moshling in new[] { 5, 6, 7, 8, 9 }) model.MoshlingLibrary.UnlockNewMoshling(moshling, model, false);
        // With moshlings 5 to 9 unlocked silently, the same event now opens the popup, priced at
        // 100 rox.
        Singleton<EventManager>.Instance.TriggerEvent(new ShowSpoonsPopupEvent(false));
        GoldenSpoonPopup popUp = Object.FindObjectOfType<GoldenSpoonPopup>();
        Assert.Equal("100", popUp.transform.Find("Get/Cost").GetComponent<Text>().text);
        // The shops must be registered before Buy, because that button loads the shop scene.
        RegisterShops();
        popUp.transform.Find("Get/Buy").GetComponent<Button>().onClick.Invoke();
        ShopPlayAreaController shop = GameScene.WaitForPlayArea<ShopPlayAreaController>();

        // The popup opens the spoons tab, which shows one item. Buying it takes 100 of the 150
        // rox, and Exit then loads MoshlingCollection rather than the map.
        Buy(Assert.Single(ShownItems()));
        Assert.Equal(1, model.CurrencyModelSpoons.totalCurrency);
        Assert.Equal(50, model.CurrencyModelRox.totalCurrency);
        shop.transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("MoshlingCollection", GameScene.Loading());
    }

    [Fact]
    public void HatchingTheMoshlingThatCompletesASetUnlocksItsWallpaperInTheShop()
    {
        // The collection scene must be registered before the game starts so LoadPlayArea can build
        // it.
        MoshlingsTests.RegisterCollectionScene();
        GameModel model = ReturningPlayerWithRox(0).GameModel;
        // Moshlings 5 to 7 are unlocked silently, so item 36 is still absent from the decorations;
        // moshling 8 is then unlocked with the default third argument.
        foreach (int moshling in new[] { 5, 6, 7 }) model.MoshlingLibrary.UnlockNewMoshling(moshling, model, false);
        Assert.DoesNotContain(ShopItemParser.Parse(VersionID.decorations, model).shopItems, item => item.id == 36);
        model.MoshlingLibrary.UnlockNewMoshling(8, model);

        // The collection is loaded with Sanctuary as the last argument and given 20 frames to
        // build its sets.
        Transform collection = GameScene.LoadPlayArea<MoshlingCollectionPlayAreaController>("MoshlingCollection", null, "Sanctuary").transform;
        Engine.Run(20);
        // Firing the "complete" animation event on the set's moshling is what brings up the
        // NewWallpaper popup.
        collection.Find("ScrollGroup/Sets/Puppies/bruiser").GetComponent<AnimationEventReciever>().OnAnimationEvent("complete");
        GameObject popUp = collection.Find("NewWallpaper").gameObject;
        Assert.True(Engine.RunUntil(() => popUp.activeSelf, 100));
        Assert.Equal("Puppies Wallpaper", popUp.transform.Find("Name").GetComponent<Text>().text);
        // Item 36 now appears in the decorations parse as a wall decoration.
        Assert.Contains(ShopItemParser.Parse(VersionID.decorations, model).shopItems, item => item.id == 36 && item.itemType == ItemType.DECORATION_WALL);
    }

    // The map's buttons, the monstars and the content they lock

    [Fact]
    public void TheMapsTreehouseButtonLoadsTheTreehouse()
    {
        TreehouseScene.Register();
        GameScene.Start(() =>
        {
            // TreehouseScene's returning player is used so the Treehouse scene has what it needs
            // when loaded.
            ReturningPlayerWithTheMap(TreehouseScene.ReturningPlayer);
            // asked to back the game up today: the map does not ask again
            PersistanceSystem.PersistData(PersistanceKey.SAVE_BACKUP_LAST_PROMPTED, System.DateTime.Now.ToShortDateString());
        });
        MapScene.Open();

        MapScene.Button("Treehouse").onClick.Invoke();
        // While the Treehouse loads the map's Settings button isn't interactable, so it can't be
        // tapped mid-load.
        Assert.False(MapScene.Button("Settings").interactable);
        Assert.Equal("Treehouse", GameScene.Loading());
        Assert.NotNull(GameScene.WaitForPlayArea<TreehousePlayAreaController>());
        // After the load the map's play area no longer exists.
        Assert.Null(Object.FindObjectOfType<MapPlayAreaController>());
    }


    [Fact]
    public void TheMapsArcadeButtonOpensTheArcadeWhoseGamesComeBackToItAndWhoseExitLeadsToTheMap()
    {
        GameScene.Start(() =>
        {
            MapPlayerWithTheHubs();
            // An egg is persisted at ARCADE_SPOT_1 with a date one day past the server time, so it
            // still counts when the arcade opens.
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS, ((int)HiddenEggSpot.ARCADE_SPOT_1).ToString());
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS_DATE, DateTimeController.ServerTime.AddDays(1).ToString());
        });
        // MinigameTemplate is built from the tiles template test's scene.
        Engine.RegisterScene("MinigameTemplate", () => Activate(TilesTemplateTests.BuildScene()));
        MapScene.Open();

        MapScene.Button("Arcade").onClick.Invoke();
        Transform arcade = GameScene.WaitForPlayArea<ArcadePlayAreaController>().transform;
        // The game buttons appear in the order of ArcadeGames, each named after its scene.
        Assert.Equal(ArcadeGames.Select(g => g[0]), arcade.Find("Games").Cast<Transform>().Select(b => b.name));
        // The button label is resolved from the locale key, not the key itself.
        Assert.Equal("Ice Cream Parlour", arcade.Find("Games/IceCream").GetComponentInChildren<Text>().text);
        Assert.All(new[] { "Moshling0", "Moshling1" }, m => Assert.NotNull(arcade.Find(m).GetComponentInChildren<MoshlingView>()));
        Assert.NotNull(arcade.Find("ARCADE_SPOT_1").GetComponentInChildren<EggView>());
        // Only the spot with a persisted egg keeps an egg view; the arcade has no object named
        // after spot 2.
        Assert.Null(arcade.Find("ARCADE_SPOT_2"));

        arcade.Find("Games/MinigameTemplate").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameScene.WaitForPlayArea<MinigameTemplateGameController>());
        // Leaving the minigame takes two taps, ExitButton and then Exit, with 10 frames between
        // them before the arcade returns.
        Object.FindObjectsOfType<Button>().Single(b => b.name == "ExitButton").onClick.Invoke();
        Engine.Run(10);
        Object.FindObjectsOfType<Button>().Single(b => b.name == "Exit").onClick.Invoke();
        arcade = GameScene.WaitForPlayArea<ArcadePlayAreaController>().transform;

        arcade.Find("ReturnToMap").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(MapScene.Open());
    }

    [Fact]
    public void TheMapsShoppingCentreButtonOpensTheCentreWhoseDIYShopSellsFurnitureAndLeadsBack()
    {
        GameModel model = GameScene.Start(() =>
        {
            MapPlayerWithTheHubs();
            // 300 rox: the DIY shop's first item costs 250, leaving 50.
            PersistanceSystem.PersistData(PersistanceKey.CURRENCY, "300");
        }).GameModel;
        MapScene.Open();

        MapScene.Button("ShoppingCentre").onClick.Invoke();
        Transform centre = GameScene.WaitForPlayArea<ShoppingCentrePlayAreaController>().transform;
        // Every wandering-moshling container in the centre gets a moshling view.
        Assert.All(centre.Find("Moshlings").GetComponentsInChildren<MallWanderingMoshlingContainer>(), c => Assert.NotNull(c.GetComponentInChildren<MoshlingView>()));
        centre.Find("ShopDIY").GetComponent<Button>().onClick.Invoke();
        GameScene.WaitForPlayArea<ShopPlayAreaController>();
        Assert.Equal(new[] { "250", "300" }, ShownItems().Select(Price));

        Buy(ShownItems()[0]);
        Assert.Equal(50, model.CurrencyModelRox.totalCurrency);
        Assert.True(model.InventoryModel.HasItem(model.InventoryModel.GetItemModel(ItemType.FURNITURE, 0)));
        // the popup names a furniture by its sprite (from the items bundles loaded at the start), a decoration by its kind
        Assert.Equal("Lamp", ItemNameShown(ShownItems()[1]));
        Tab(1).onClick.Invoke();
        Assert.Equal("Decor 04 Door", ItemNameShown(ShownItems()[4]));
        // The shop's Exit goes back to the shopping centre it was opened from, not to the map.
        Shop().Find("Exit").GetComponent<Button>().onClick.Invoke();
        centre = GameScene.WaitForPlayArea<ShoppingCentrePlayAreaController>().transform;
        centre.Find("ReturnToMap").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(MapScene.Open());
    }

    [Fact]
    public void TheMonstarLevelIsRaisedByTheMoshlingsOwnedAndOpensTheShopItemsOfThatLevel()
    {
        GameController game = GameScene.Start(() =>
        {
            // ReturningPlayer runs first, then a separate GameModel unlocks moshlings 2 to 4 and
            // saves monstars as "0".
            GameScene.ReturningPlayer();
            // a save from before monstars: five moshlings owned, no monstars yet
            GameModel before = new GameModel();
            foreach (int moshling in new[] { 2, 3, 4 }) before.MoshlingLibrary.UnlockNewMoshling(moshling, before, false);
            PersistanceSystem.PersistData(PersistanceKey.MONSTARS, "0");
        });
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        MonstarModel monstars = game.GameModel.MonstarModel;
        // Loading raises the level to 2 from the moshlings owned and re-saves the monstars value
        // as "120".
        Assert.Equal(2, monstars.monstarsLevel);
        Assert.Equal("120", PersistanceSystem.GetValueFor(PersistanceKey.MONSTARS));

        ShopPlayAreaController shop = OpenShop();
        // items[5] is Sugar, which is locked for a level 0 player; at level 2 it shows the New
        // badge instead of the padlock.
        ShopItemView sugar = ShownItems()[5];
        Assert.False(sugar.transform.Find("Lock").gameObject.activeSelf);
        Assert.True(sugar.transform.Find("New").gameObject.activeSelf);
        Tap(sugar);
        Assert.True(shop.transform.Find("ConfirmationPopUp").gameObject.activeSelf);
        // Because the item is unlocked, the tap opens the confirmation popup and no
        // MonstarLockedPopUp exists.
        Assert.Null(Object.FindObjectOfType<MonstarLockedPopUp>());
    }

    // Rox trees and currency

    [Fact]
    public void RoxArePickedFromARipeTreeWhichThenWaitsForTheNextDay()
    {
        // A player who has unlocked the map starts on the Map scene.
        GameController game = GameScene.Start(ReturningPlayerWithTheMap);
        Assert.Equal("Map", GameScene.Loading());
        MapScene.Open();
        CurrencyModel rox = game.GameModel.CurrencyModelRox;
        // Tree 0's animator starts with its Rox bool set, which marks a ripe tree.
        Animator tree = Object.FindObjectsOfType<RoxTree>().Single(t => t.id == 0).GetComponent<Animator>();
        Assert.True(tree.GetBool("Rox"));

        MapScene.TapTree(0);
        // One tap adds between 23 and 30 rox and sets the TreeTapped trigger; the award popup's
        // counter shows the new total.
        Assert.InRange(rox.totalCurrency, 23, 30);
        Assert.Contains("TreeTapped", tree.SetTriggers);
        Assert.Equal(rox.totalCurrency.ToString(), game.GetPopUpConstantRatioCanvas().transform.Find("RoxAward/Counter").GetComponent<Text>().text);
        int picked = rox.totalCurrency;
        // A second tap on the same tree adds nothing until the next day.
        MapScene.TapTree(0);
        Assert.Equal(picked, rox.totalCurrency);

        // the map's sound effects, by the camera's distance, stop while a chest is opened on it
        AudioSource waterfall = GameObject.Find("Waterfall").GetComponent<AudioSource>();
        // The waterfall's volume is set by the camera's distance and is checked to three decimals.
        Assert.Equal(0.6f, waterfall.volume, 3);
        Singleton<EventManager>.Instance.TriggerEvent(new StopMapSfxEvent());
        // StopMapSfxEvent deactivates the sound objects and PlayMapSfxEvent reactivates them.
        Assert.False(waterfall.gameObject.activeInHierarchy);
        Singleton<EventManager>.Instance.TriggerEvent(new PlayMapSfxEvent());
        Assert.True(waterfall.gameObject.activeInHierarchy);

        // the shop shows the rox held; back from it to the map, the picked tree still waits and the others are ripe
        ShopPlayAreaController shop = OpenShop();
        Assert.Equal(picked.ToString(), shop.transform.Find("Counter/Rox").GetComponent<Text>().text);
        // OpenShop loaded the shop with Map as the last argument, so Exit returns to the map,
        // where tree 0 is still bare and tree 1 is ripe.
        shop.transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
        MapScene.Open();
        RoxTree[] trees = Object.FindObjectsOfType<RoxTree>();
        Assert.False(trees.Single(t => t.id == 0).GetComponent<Animator>().GetBool("Rox"));
        Assert.True(trees.Single(t => t.id == 1).GetComponent<Animator>().GetBool("Rox"));
        MapScene.TapTree(1);
        Assert.True(rox.totalCurrency > picked);
    }

    internal static void ReturningPlayerWithTheMap()
    {
        // Uses GameScene's returning player.
        ReturningPlayerWithTheMap(GameScene.ReturningPlayer);
    }

    /// <summary>The map registered, that returning player (GameScene's, TreehouseScene's), who has unlocked the map.</summary>
    internal static void ReturningPlayerWithTheMap(System.Action player)
    {
        // The map scene is registered before the player setup runs.
        MapScene.Register();
        player();
        // Saving Map in UNLOCKED_CONTENT is what makes the game start on the map.
        PersistanceSystem.PersistData(PersistanceKey.UNLOCKED_CONTENT, LockedContentType.Map.ToString());
    }

    // The map's hubs: the Arcade (its games: scene and name key, the ArcadeGamesModel asset of shared_arcade_icons) and
    // the ShoppingCentre, each with its moshlings, its hidden eggs and its way back to the map

    private static readonly string[][] ArcadeGames =
    {
        new[] { "FlickNMix", "ui_flicknmix_name" }, new[] { "PuzzlePalace", "ui_puzzlepalace_name" },
        new[] { "PotionCommotion", "ui_potioncommotion_name" }, new[] { "Fenletec", "ui_fenletec_name" },
        new[] { "EggMatch", "ui_eggmatch_name" }, new[] { "MoshiSlide", "ui_moshislide_name" },
        new[] { "IceCream", "ui_icecream_name" }, new[] { "MinigameTemplate", "ui_minigametemplate_name" }
    };

    private static void MapPlayerWithTheHubs()
    {
        ReturningPlayerWithTheMap();
        // Saving today's date as the last backup prompt keeps the map from asking again.
        PersistanceSystem.PersistData(PersistanceKey.SAVE_BACKUP_LAST_PROMPTED, System.DateTime.Now.ToShortDateString());
        Engine.RegisterScene("Arcade", BuildArcadeScene);
        Engine.RegisterScene("ShoppingCentre", BuildShoppingCentreScene);
        // The ArcadeGamesModel asset is built on request, one entry per ArcadeGames row, with a
        // placeholder icon named after the scene.
        Engine.RegisterAsset("shared_arcade_icons", "ArcadeGamesModel", () =>
        {
            ArcadeGamesModel games = ScriptableObject.CreateInstance<ArcadeGamesModel>();
            games.arcadeGames = ArcadeGames.Select(g => new ArcadeGameInfo { sceneToLoad = g[0], nameLocaleKey = g[1], iconSprite = TreehouseRoomScene.Placeholder(g[0]) }).ToArray();
            return games;
        });
        // The shops are registered too, since the shopping centre's buttons load them.
        RegisterShops();
    }

    private static void BuildArcadeScene()
    {
        GameObject root = Root("Arcade", true);
        root.AddComponent<Canvas>();
        ArcadePlayAreaController arcade = root.AddComponent<ArcadePlayAreaController>();
        // The game-button prefab carries a Name label, which the test reads as the game's display
        // name.
        GameObject game = Engine.CreatePrefab("ArcadeGame");
        game.AddComponent<RectTransform>();
        game.AddComponent<Image>();
        Add<LocaleText>(game, "Name");
        Set(arcade, "_gameButtonPrefab", game.AddComponent<Button>());
        Set(arcade, "_gameButtonsGroup", Child(root, "Games").transform);
        // Two moshling slots, Moshling0 and Moshling1, each targeting its own transform.
        Set(arcade, "_arcadeMoshlings", Enumerable.Range(0, 2).Select(i =>
        {
            ArcadeMoshlingView moshling = Child(root, "Moshling" + i, false).AddComponent<ArcadeMoshlingView>();
            return Set(moshling, "_moshlingTarget", moshling.transform);
        }).ToArray());
        // Both arcade egg spots are wired, and the persisted egg data decides which one keeps its
        // egg.
        Set(arcade, "_hiddenEggViews", new[] { MapScene.HiddenEgg(root, HiddenEggSpot.ARCADE_SPOT_1), MapScene.HiddenEgg(root, HiddenEggSpot.ARCADE_SPOT_2) });
        Set(Add<ReturnToMapView>(root, "ReturnToMapView"), "_mapButton", Add<Button>(root, "ReturnToMap"));
        // The root is activated only after every field is set, so the controllers start fully
        // wired.
        Activate(root);
    }

    private static void BuildShoppingCentreScene()
    {
        GameObject root = Root("ShoppingCentre", true);
        root.AddComponent<Canvas>();
        ShoppingCentrePlayAreaController centre = root.AddComponent<ShoppingCentrePlayAreaController>();
        // Three wandering containers, each with its own animator.
        MallWanderingMoshlingsView moshlings = Child(root, "Moshlings", false).AddComponent<MallWanderingMoshlingsView>();
        Set(moshlings, "_moshlingsContainer", Enumerable.Range(0, 3).Select(i =>
        {
            GameObject container = Child(moshlings.gameObject, "Container" + i, false);
            return Set(container.AddComponent<MallWanderingMoshlingContainer>(), "_animator", container.AddComponent<Animator>());
        }).ToArray());
        Set(centre, "_wanderingMoshlingsView", moshlings);
        Set(centre, "_grosseryButton", Add<Button>(root, "ShopGrossery"));
        Set(centre, "_diyButton", Add<Button>(root, "ShopDIY"));
        // The centre's two egg spots are wired the same way as the arcade's.
        Set(centre, "_hiddenEggViews", new[] { MapScene.HiddenEgg(root, HiddenEggSpot.SHOPPING_CENTRE_SPOT_1), MapScene.HiddenEgg(root, HiddenEggSpot.SHOPPING_CENTRE_SPOT_2) });
        Set(Add<ReturnToMapView>(root, "ReturnToMapView"), "_mapButton", Add<Button>(root, "ReturnToMap"));
        Activate(root);
    }

    // The shop scene, its tabs and item views

    private static ShopPlayAreaController OpenShop()
    {
        RegisterShops();
        return GameScene.LoadPlayArea<ShopPlayAreaController>("ShopGrossery", null, "Map");
    }

    private static void RegisterShops()
    {
        // Each shop scene is built with its own hidden-egg spot.
        Engine.RegisterScene("ShopGrossery", () => BuildShopScene("ShopGrossery", HiddenEggSpot.SHOP_GROSSERY_SPOT_1));
        Engine.RegisterScene("ShopDIY", () => BuildShopScene("ShopDIY", HiddenEggSpot.SHOP_DYI_SPOT_1));
        // The emoshi view prefab is registered here because moshling views in the shops add one.
        Prefab("shared_miscellaneous", "emoshiview", BuildEmoshiView);
        GameScene.RegisterEggPrefab();
    }

    private static Transform Shop()
    {
        return Object.FindObjectOfType<ShopPlayAreaController>().transform;
    }

    private static ShopItemView[] ShownItems()
    {
        // The shown items are read from the Shelves group in hierarchy order, which is the order
        // the tests index.
        return Shop().Find("Shelves").GetComponentsInChildren<ShopItemView>().ToArray();
    }

    private static Button Tab(int index)
    {
        return Shop().Find("Tabs/Tab" + index).GetComponent<Button>();
    }

    private static string Price(ShopItemView item)
    {
        return item.transform.Find("Price/Cost").GetComponent<Text>().text;
    }

    private static void Tap(ShopItemView item)
    {
        item.GetComponent<Button>().onClick.Invoke();
        // Ten frames let the confirmation or locked popup open before the caller looks for it.
        Engine.Run(10);
    }

    private static string ItemNameShown(ShopItemView item)
    {
        // The popup is cancelled and given ten frames so the next tap starts with it closed.
        Tap(item);
        Transform popUp = Shop().Find("ConfirmationPopUp");
        string name = popUp.Find("Group/Name").GetComponent<Text>().text;
        popUp.Find("Group/Cancel").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        return name;
    }

    private static void Buy(ShopItemView item)
    {
        Tap(item);
        Button confirm = Shop().Find("ConfirmationPopUp/Group/Confirm").GetComponent<Button>();
        // Buying something that can't be afforded fails here, instead of the tap doing nothing
        // without notice.
        Assert.True(confirm.interactable);
        confirm.onClick.Invoke();
        Engine.Run(10);
    }

    /// <summary>A shop scene: the grossery's view has its toys upsell; the egg hidden at the shop's spot.</summary>
    private static void BuildShopScene(string shopType, HiddenEggSpot eggSpot)
    {
        GameObject root = Root(shopType, true);
        root.AddComponent<Canvas>();
        ShopPlayAreaController controller = root.AddComponent<ShopPlayAreaController>();
        // Only the grocery shop gets GrosseryShopView, which adds the toys upsell below; DIY uses
        // the plain ShopView.
        ShopView view = shopType == "ShopGrossery" ? root.AddComponent<GrosseryShopView>() : root.AddComponent<ShopView>();
        Set(controller, "_shopType", shopType);
        Set(controller, "_shopView", view);
        Set(controller, "_hiddenEggView", MapScene.HiddenEgg(root, eggSpot));

        GameObject keeper = Child(root, "ShopKeeper", false);
        GAFBakedMovieClip clip = keeper.AddComponent<GAFBakedMovieClip>();
        clip.setSequence("idle", true);
        ShopKeeperView keeperView = keeper.AddComponent<ShopKeeperView>();
        Set(keeperView, "_shopKeeperMovieClip", clip);
        // The shopkeeper gets one phrase and a welcome clip.
        Set(keeperView, "_phrases", new[] { new AudioClip { name = "phrase" } });
        Set(keeperView, "_welcomePhrase", new AudioClip { name = "welcome" });
        Set(controller, "_shopKeeperView", keeperView);

        Set(view, "_exitButton", Add<Button>(root, "Exit"));
        CurrencyCounter counter = Add<CurrencyCounter>(root, "Counter");
        Set(counter, "_currencyLabel", Add<Text>(counter.gameObject, "Rox"));
        Set(view, "_currencyCounter", counter);
        Set(view, "_shelvesGroup", Add<VerticalLayoutGroup>(root, "Shelves"));
        Set(view, "_itemPanelBackground", Add<Image>(root, "ItemPanel"));
        Set(view, "_itemViewPrefab", ShopItemPrefab());
        GameObject tabs = Child(root, "Tabs");
        // Three tabs named Tab0 to Tab2, which Tab(index) finds by name.
        ShopTabView[] tabViews = new ShopTabView[3];
        for (int i = 0; i < tabViews.Length; i++)
        {
            GameObject tab = Child(tabs, "Tab" + i);
            tab.AddComponent<Button>();
            tabViews[i] = tab.AddComponent<ShopTabView>();
            Set(tabViews[i], "_iconImage", Add<Image>(tab, "Icon"));
            Set(tabViews[i], "_tabBackground", tab.AddComponent<Image>());
        }
        Set(view, "_tabs", tabViews);
        SpriteAtlasModel tabIcons = ScriptableObject.CreateInstance<SpriteAtlasModel>();
        // The tab icon atlas is empty, so the tabs are built without icons.
        tabIcons.spriteNames = new Sprite[0];
        Set(view, "_tabsIconModel", tabIcons);
        Set(view, "_moshlingTarget", Child(root, "Moshling", false).transform);
        Set(view, "_inactiveTabsGroup", tabs.transform);
        Set(view, "_activeTabGroup", Child(root, "ActiveTab").transform);
        Set(view, "_confirmationPopUp", ConfirmationPopUp(root));
        GameObject shelf = Engine.CreatePrefab("Shelf");
        shelf.AddComponent<RectTransform>();
        shelf.AddComponent<Image>();
        Set(view, "_shelfPrefab", shelf.AddComponent<GridLayoutGroup>());
        Set(view, "_scrollRect", Add<ScrollRect>(root, "Scroll"));

        // The upsell is wired only for the grocery view, through its image loader and spinner.
        if (view is GrosseryShopView)
        {
            ExternalShopUpsellView upsell = Add<ExternalShopUpsellView>(root, "ToysUpsell");
            Set(upsell, "_visitShopButton", Add<Button>(upsell.gameObject, "Visit"));
            ExternalImageLoader loader = Add<ExternalImageLoader>(upsell.gameObject, "Image");
            Set(loader, "_image", loader.gameObject.AddComponent<RawImage>());
            Set(loader, "_spinner", Child(upsell.gameObject, "Spinner"));
            Set(upsell, "_externalImageLoader", loader);
            Set(view, "_externalShopUpsellView", upsell);
        }
        // The root is activated only after every field is set, as in the hub scenes.
        Activate(root);
    }

    private static ShopConfirmationPopUp ConfirmationPopUp(GameObject root)
    {
        ShopConfirmationPopUp popUp = Add<ShopConfirmationPopUp>(root, "ConfirmationPopUp");
        GameObject group = Child(popUp.gameObject, "Group");
        Set(popUp, "_fadePanel", popUp.gameObject.AddComponent<Image>());
        Set(popUp, "_popUpGroup", group.transform);
        Set(popUp, "_confirmButton", Add<Button>(group, "Confirm"));
        Set(popUp, "_cancelButton", Add<Button>(group, "Cancel"));
        Set(popUp, "_nameLabel", Add<Text>(group, "Name"));
        Set(popUp, "_roxLabel", Add<Text>(group, "Price"));
        Set(popUp, "_itemImage", Add<Image>(group, "Item"));
        // The popup starts hidden; the tests check that a tap turns it on and Cancel turns it off.
        popUp.gameObject.SetActive(false);
        return popUp;
    }

    private static ShopItemView ShopItemPrefab()
    {
        GameObject prefab = Engine.CreatePrefab("ShopItem");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Button>();
        ShopItemView item = prefab.AddComponent<ShopItemView>();
        // Price/Cost, Lock and New are the child names the tests' lookups depend on.
        GameObject price = Child(prefab, "Price");
        Set(item, "_singlePriceGroup", price);
        Set(item, "_singleCostLabel", Add<Text>(price, "Cost"));
        Set(item, "_image", Add<Image>(prefab, "Image"));
        GameObject padlock = Child(prefab, "Lock");
        MonstarsLockIcon lockIcon = padlock.AddComponent<MonstarsLockIcon>();
        // The padlock's level label is a TextMeshPro text, unlike the UI Text labels elsewhere.
        Set(lockIcon, "_levelLabel", Add<TMPro.TextMeshProUGUI>(padlock, "Level"));
        Set(item, "_monstarsLockIcon", lockIcon);
        Set(item, "_newBadge", Add<Image>(prefab, "New"));
        return item;
    }

    private static void BuildGoldenSpoonPopUp(GameObject prefab)
    {
        prefab.AddComponent<RectTransform>();
        GoldenSpoonPopup popUp = prefab.AddComponent<GoldenSpoonPopup>();
        // The Get group holds the cost and Buy button the spoon test uses; the Use group holds
        // Cancel and Use.
        GameObject get = Child(prefab, "Get");
        Set(popUp, "_getSpoonsPopUp", get);
        Set(popUp, "_closeButton", Add<Button>(get, "Close"));
        Set(popUp, "_spoonCost", Add<Text>(get, "Cost"));
        Set(popUp, "_buySpoonButton", Add<Button>(get, "Buy"));
        GameObject use = Child(prefab, "Use");
        Set(popUp, "_useSpoonsPopUp", use);
        Set(popUp, "_cancelButton", Add<Button>(use, "Cancel"));
        Set(popUp, "_useButton", Add<Button>(use, "Use"));
    }

    /// <summary>The happiness meter shown over a moshling (MoshlingView.AddEmoshiView).</summary>
    internal static void BuildEmoshiView(GameObject prefab)
    {
        EmoshiView view = prefab.AddComponent<EmoshiView>();
        // The meter's parts all hang from one Container, which also carries the animation event
        // receiver.
        GameObject container = Child(prefab, "Container", false);
        Set(view, "_emoshiContainer", container);
        Set(view, "_emoshiMarker", Child(container, "Marker", false));
        Set(view, "_animatorMeterView", container.AddComponent<Animator>());
        Set(view, "_animatorMeterCounter", Child(container, "Counter", false).AddComponent<Animator>());
        Set(view, "_eventReciever", container.AddComponent<AnimationEventReciever>());
        Set(view, "_pointsAmount", Add<Text>(container, "Points"));
        GameObject sun = Child(container, "Sun", false);
        EmoshiSunBakedAnim sunAnim = sun.AddComponent<EmoshiSunBakedAnim>();
        Set(sunAnim, "_animator", sun.AddComponent<Animator>());
        // The sun is given no sprites to animate.
        Set(sunAnim, "_sprites", new SpriteRenderer[0]);
        Set(view, "_sun", sunAnim);
        Set(view, "_changedToHappy", new[] { new AudioClip { name = "happy" } });
        Set(view, "_changedToSad", new[] { new AudioClip { name = "sad" } });
        Set(view, "_happinessMarkerSprite", container.AddComponent<SpriteRenderer>());
        Set(view, "_happinessMeterSprite", Child(container, "Meter", false).AddComponent<SpriteRenderer>());
    }
}
