// Dodgy Dealz: the play area loaded as the game loads one, an item tapped in its inventory priced by the
// sell pop-up and sold for rox (AwardRoxEvent through the Game scene's listener), the inventory updated.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneHost;

public class DodgyDealzTests
{
    private const int ShopWallpaper = 2; // on the decorations shop's list at 200 rox
    private GameModel _model;

    public DodgyDealzTests()
    {
        // xUnit builds a new instance of the class for each test, so every test begins from
        // GameHost.FreshStart rather than from the state a previous test left behind.
        GameHost.FreshStart();
    }

    /// <summary>
    /// The start callback runs in order: it marks the player as returning, adds the wallpaper
    /// through a separate GameModel, restarts the host and reloads persisted data, and only then
    /// does the game take its model. The Sanctuary is awaited and the Dodgy Dealz builder is
    /// registered before LoadPlayArea asks for the "DodgyDealz" scene.
    /// </summary>
    private DodgyDealzPlayAreaController Load()
    {
        _model = GameScene.Start(() =>
        {
            GameScene.ReturningPlayer();
            new GameModel().InventoryModel.AddItem(ItemType.DECORATION_WALL, ShopWallpaper);
            GameHost.Restart();
            PersistanceSystem.LoadAllData();
        }).GameModel;
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        Engine.RegisterScene("DodgyDealz", BuildScene);
        DodgyDealzPlayAreaController area = GameScene.LoadPlayArea<DodgyDealzPlayAreaController>("DodgyDealz");
        // The wallpapers tab is opened so that InventoryScene.Icons() lists the wall decorations,
        // among them the wallpaper added in the start callback.
        InventoryScene.OpenTab<WallpapersTab>();
        return area;
    }

    [Fact]
    public void AWallpaperTappedInTheInventoryIsSoldForRoxAndLeavesTheInventory()
    {
        Load();
        int rox = _model.CurrencyModelRox.totalCurrency;
        // Single fails the test if the wallpaper shows zero times or more than once among the
        // icons.
        InventoryItemIconView icon = InventoryScene.Icons().Single(i => i.itemModel.itemID == ShopWallpaper);
        InventoryScene.Tap(icon);
        // The hundred frames let the tap open the chest lid and bring up the sell pop-up before
        // either is checked.
        Engine.Run(100);
        Assert.True(GameObject.Find("LidOpen").activeSelf);
        SellPopUpView popUp = Object.FindObjectOfType<SellPopUpView>();
        // The price is shown as four digits, so the 80 rox this wallpaper sells for reads "0080".
        Assert.Equal("0080", popUp.GetComponentInChildren<TextMeshProUGUI>().text);

        // The Sell button is pressed through its onClick, and ten frames then let the rox award
        // and the inventory update go through.
        popUp.transform.Find("Sell").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        Assert.Equal(rox + 80, _model.CurrencyModelRox.totalCurrency);
        Assert.Equal(0, _model.InventoryModel.ItemQuantity(icon.itemModel));
        Assert.DoesNotContain(ShopWallpaper, InventoryScene.Icons().Select(i => i.itemModel.itemID));
        // The "fall" trigger must be among the triggers set on the chest's Animator after the
        // sale.
        Assert.Contains("fall", Object.FindObjectOfType<DodgyDealzChestView>().GetComponent<Animator>().SetTriggers);
    }

    [Fact]
    public void AnItemOffTheShopsListIsPricedAtTheDefaultAndACancelledSaleKeepsIt()
    {
        Load();
        int rox = _model.CurrencyModelRox.totalCurrency;
        // This needs the returning player to own at least one item other than the wallpaper in
        // this tab, and the last assert expects exactly one of it.
        InventoryItemIconView icon = InventoryScene.Icons().First(i => i.itemModel.itemID != ShopWallpaper);
        InventoryScene.Tap(icon);
        Engine.Run(100);
        // An item that is not on the shop's list is priced at 10 rox, shown as "0010".
        Assert.Equal("0010", Object.FindObjectOfType<SellPopUpView>().GetComponentInChildren<TextMeshProUGUI>().text);
        Object.FindObjectOfType<SellPopUpView>().transform.Find("Cancel").GetComponent<Button>().onClick.Invoke();
        Engine.Run(10);
        // Cancel removes the pop-up entirely, and the chest goes back to its closed lid, which is
        // found by its name "LidClosed".
        Assert.Null(Object.FindObjectOfType<SellPopUpView>());
        Assert.NotNull(GameObject.Find("LidClosed"));
        Assert.Equal(rox, _model.CurrencyModelRox.totalCurrency);
        Assert.Equal(1, _model.InventoryModel.ItemQuantity(icon.itemModel));
    }

    /// <summary>The Dodgy Dealz scene: the shopkeeper's spot, the chest, the sell pop-up and the inventory panel.</summary>
    private static void BuildScene()
    {
        GameObject root = Root("DodgyDealz");
        DodgyDealzPlayAreaController area = root.AddComponent<DodgyDealzPlayAreaController>();
        GameObject canvas = InventoryScene.Canvas("DodgyDealzCanvas");
        // Set writes the named private field on the component, so each string must match a field
        // of that class or the scene is built wrong.
        Set(area, "_mapButton", Add<Button>(canvas, "MapButton"));
        Set(area, "_shopkeeperContainer", Child(root, "Shopkeeper", false));

        GameObject chestObject = Child(canvas, "Chest");
        DodgyDealzChestView chest = chestObject.AddComponent<DodgyDealzChestView>();
        Set(chest, "_lidOpen", Child(chestObject, "LidOpen"));
        // The field named _lidClose holds the object called "LidClosed", and the cancel test finds
        // that object by this name.
        Set(chest, "_lidClose", Child(chestObject, "LidClosed"));
        // This Animator records the triggers it is given, and the sell test reads them back
        // through SetTriggers.
        Set(chest, "_animator", chestObject.AddComponent<Animator>());
        Set(chest, "_chestItemImg", Add<Image>(chestObject, "Item"));
        Set(area, "_chestView", chest);

        GameObject popUpObject = Child(canvas, "SellPopUp");
        SellPopUpView popUp = popUpObject.AddComponent<SellPopUpView>();
        Set(popUp, "_sellButton", Add<Button>(popUpObject, "Sell"));
        Set(popUp, "_cancelButton", Add<Button>(popUpObject, "Cancel"));
        Set(popUp, "_itemImage", Add<Image>(popUpObject, "Item"));
        Set(popUp, "_priceTxt", Add<TextMeshProUGUI>(popUpObject, "Price"));
        Set(area, "_sellPopUpView", popUp);

        DodgyDealzInventoryController inventory = root.AddComponent<DodgyDealzInventoryController>();
        Set(inventory, "_inventoryView", InventoryScene.Inventory(canvas));
        Set(inventory, "_inventoryCanvas", canvas.GetComponent<Canvas>());
        Set(area, "_inventoryController", inventory);
        // Root and canvas are activated only after every field has been set, so the components
        // start up with all their references in place.
        Activate(root, canvas);
    }
}
