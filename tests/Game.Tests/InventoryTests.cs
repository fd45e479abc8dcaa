/*
 * Drives the inventory panel through scripted scenes and checks both what it shows and what the
 * save records. Each test first builds a scene. It then either opens the inventory with the
 * treehouse room's chest button (OpenRoom) or sets up an InventoryView directly with tabs and a
 * filter (InventoryOf). After that it taps tabs, icons and page buttons, advances the engine and
 * asserts. Shown returns the IDs of the visible icons in order, so the assertions check order as
 * well as content. _model is only valid after one of the two opening helpers has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class InventoryTests
{
    /// <summary>
    /// Assigned by OpenRoom or InventoryOf; tests that read it must call one of them first.
    /// </summary>
    private GameModel _model;
    private TreehouseRoomController _room;

    public InventoryTests()
    {
        // xUnit builds a new instance for every test, so every test begins from its own
        // FreshStart.
        GameHost.FreshStart();
    }

    /// <summary>A regular of the treehouse (with what before adds to the save) in a room, the inventory opened.</summary>
    private void OpenRoom(Action<GameModel> before = null)
    {
        // The before callback goes into the room's save setup, so items added there are already
        // held when the scene loads.
        GameController game = GameScene.Start(() => TreehouseRoomScene.Regular(before));
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        _model = game.GameModel;
        _room = TreehouseRoomScene.Open(_model);
        // The chest button's onClick is invoked directly, and the run that follows lets the panel
        // open before any assertion reads it.
        Object.FindObjectOfType<ChestInventoryButton>().Button.onClick.Invoke();
        Engine.Run(10);
    }

    private static int[] Shown()
    {
        // Icons are read in the order InventoryScene.Icons returns them, so comparisons against
        // Take and Skip also check order.
        return InventoryScene.Icons().Select(i => i.itemModel.itemID).ToArray();
    }

    private static Button PageButton(string name)
    {
        // Returns null when no button has that name, which is how the tests check that a page
        // button is hidden.
        return Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
    }

    [Fact]
    public void TheRoomInventoryListsATabPageByPageAndPutsAWallpaperUpReturningTheOldOne()
    {
        // This adds ten foods, IDs 2 to 11. The count of 12 asserted below means the regular save
        // already held two.
        OpenRoom(model => { for (int id = 2; id < 12; id++) model.InventoryModel.AddItem(ItemType.FOOD, id); });
        InventoryScene.OpenTab<FoodTab>();
        int[] foods = _model.InventoryModel.items[ItemType.FOOD].Select(i => i.itemID).ToArray();
        Assert.Equal(12, foods.Length);
        // Only eight icons are shown per page, so 12 foods need two pages: 8 on the first, then 4.
        // That matches the two page indicators.
        Assert.Equal(foods.Take(8), Shown());
        Assert.NotNull(PageButton("Next"));
        Assert.Null(PageButton("Previous"));
        InventoryPageIndicator[] pages = Object.FindObjectsOfType<InventoryPageIndicator>();
        Assert.Equal(2, pages.Length);
        // The black indicator marks the current page. After Next, the highlight moves to the
        // second indicator.
        Assert.Equal(new[] { Color.black, Color.white }, pages.Select(p => p.GetComponent<Image>().color));

        PageButton("Next").onClick.Invoke();
        Engine.Run(20);
        Assert.Equal(foods.Skip(8), Shown());
        Assert.Null(PageButton("Next"));
        Assert.NotNull(PageButton("Previous"));
        Assert.Equal(new[] { Color.white, Color.black }, pages.Select(p => p.GetComponent<Image>().color));

        InventoryScene.OpenTab<WallpapersTab>();
        TreehouseRoomModel roomModel = _model.TreehouseModel.GetTreehouseRoomModel(0);
        // Read before the tap, because putting a wallpaper up replaces the room's background.
        int oldWall = roomModel.GetBackground();
        int[] walls = Shown();
        InventoryScene.Tap(InventoryScene.Icons()[0]);
        Engine.Run(20);
        Assert.Equal(walls[0], roomModel.GetBackground());
        // The tapped wallpaper leaves the list and the old one is appended at the end. For
        // example, walls [a, b, c] with old wall w become [b, c, w], in the view and in the saved
        // items alike.
        Assert.Equal(walls.Skip(1).Append(oldWall), Shown());
        Assert.Equal(walls.Skip(1).Append(oldWall), _model.InventoryModel.items[ItemType.DECORATION_WALL].Select(i => i.itemID));
    }

    [Fact]
    public void FurniturePutInTheRoomAndDraggedBackOverTheInventoryReturnsToItAfterItsOpenTabIsTapped()
    {
        OpenRoom();
        InventoryScene.OpenTab<FurnitureTab>();
        int[] furniture = Shown();
        ItemModel chair = InventoryScene.Icons()[0].itemModel;
        InventoryScene.Tap(InventoryScene.Icons()[0]);
        Engine.Run(25);
        // Assert.Single fails unless exactly one item is in the room, and returns that item.
        TreehouseRoomItem placed = Assert.Single(Object.FindObjectsOfType<TreehouseRoomItem>());
        Assert.Equal(chair, placed.itemModel);
        Assert.Equal(furniture.Skip(1), Shown());
        // The room's furniture list holds serialized item models, so containment is checked on
        // chair.Serialize().
        Assert.Contains(chair.Serialize(), _model.TreehouseModel.GetTreehouseRoomModel(0).GetRoomFurniture());

        // The furniture tab is opened again before the drag; the drop onto the inventory is tested
        // only after that.
        InventoryScene.OpenTab<FurnitureTab>();
        InventoryScene.Drag(placed, Object.FindObjectOfType<InventoryView>().transform.position);
        Engine.Run(25);
        Assert.Empty(Object.FindObjectsOfType<TreehouseRoomItem>());
        Assert.Equal(furniture.Skip(1).Append(chair.itemID), Shown());
        // The chair is back as one unit, listed last, and its serialized form is gone from the
        // room.
        Assert.Equal(1, _model.InventoryModel.ItemQuantity(chair));
        Assert.DoesNotContain(chair.Serialize(), _model.TreehouseModel.GetTreehouseRoomModel(0).GetRoomFurniture());
    }

    /// <summary>The inventory panel of another scene, set up as its controller does (the gift room, the Twistmas tree).</summary>
    private InventoryView InventoryOf(GameController game, Func<GameModel, InventoryFilter> filter, params InventoryType[] tabs)
    {
        GameScene.WaitForPlayArea<SanctuaryPlayAreaController>();
        _model = game.GameModel;
        GameObject canvas = InventoryScene.Canvas("Canvas");
        InventoryView view = InventoryScene.Inventory(canvas);
        SceneHost.Activate(canvas);
        // The filter is built from _model after it is assigned, so filter callbacks can read the
        // loaded model.
        view.Setup(_model, _model.InventoryModel, tabs.ToList(), filter(_model));
        Engine.Run(20);
        return view;
    }

    [Fact]
    public void FiltersListOnlyTheMoshlingsHeldMoreThanOnceOrTheItemsNamed()
    {
        GameController game = GameScene.Start(() => TreehouseRoomScene.Regular(model =>
        {
            // IDs 2 and 3 are unlocked twice and 4 once. The inventory still holds a single entry
            // for each (asserted below).
            foreach (int id in new[] { 2, 2, 3, 3, 4 }) model.MoshlingLibrary.UnlockNewMoshling(id, model, false);
            model.TreehouseModel.AddMoshlingToRoom(0, 3);
            model.TreehouseModel.Serialize();
            for (int id = 0; id < 6; id++) model.InventoryModel.AddItem(ItemType.FURNITURE, id);
        }));
        InventoryOf(game, model =>
        {
            InventoryFilter filter = new InventoryFilter();
            filter.AddFilter(InventoryType.MOSHLINGS, InventoryFilterType.MULTIPLES_ONLY, model.TreehouseModel);
            filter.AddFilter(InventoryType.FURNITURE, InventoryFilterType.ID_VALUE, new List<int> { 1, 4, 9 });
            return filter;
        }, InventoryType.MOSHLINGS, InventoryType.FURNITURE);
        Assert.Equal(new[] { 2, 3, 4 }, _model.InventoryModel.items[ItemType.MOSHLING].Select(m => m.itemID).OrderBy(i => i));
        // MULTIPLES_ONLY leaves out 4, which was unlocked once. It keeps 2 and 3, and 3 stays even
        // though it was placed in room 0.
        Assert.Equal(new[] { 2, 3 }, Shown().OrderBy(i => i));

        InventoryScene.OpenTab<FurnitureTab>();
        // ID_VALUE [1, 4, 9] against held furniture 0 to 5 shows 1 and 4; 9 is not held.
        Assert.Equal(new[] { 1, 4 }, Shown());
    }

    [Fact]
    public void AnEmptyTabSaysSoAndOffersWhereToGetMore()
    {
        GameController game = GameScene.Start(() => TreehouseRoomScene.Regular());
        InventoryView view = InventoryOf(game, model => new InventoryFilter(), InventoryType.MOSHLINGS, InventoryType.POTIONS);
        // The override is set after Setup, so the label still shows the default key until the
        // moshlings tab is opened again (checked below).
        view.OverrideNoItemsTextForInventoryType("ui_gift_inventory_no_moshlings", InventoryType.MOSHLINGS);
        NoItemsView noItems = Object.FindObjectOfType<NoItemsView>();
        LocaleText label = noItems.GetComponentInChildren<LocaleText>();
        Assert.Equal("ui_inventory_no_moshlings", label.Key);
        // The Visit button is hidden on the moshlings tab. On the potions tab it loads the
        // PotionCommotion scene.
        Assert.False(noItems.transform.Find("Visit").gameObject.activeSelf);

        InventoryScene.OpenTab<PotionTab>();
        Assert.Empty(Shown());
        Assert.Equal("ui_inventory_no_potions", label.Key);
        Assert.Equal(LocalizationManager.GetText("ui_inventory_no_potions"), label.text);
        InventoryScene.OpenTab<MoshlingTab>();
        Assert.Equal("ui_gift_inventory_no_moshlings", label.Key);

        InventoryScene.OpenTab<PotionTab>();
        noItems.transform.Find("Visit").GetComponent<Button>().onClick.Invoke();
        // GameScene.Loading reports the scene whose load was started by the tap.
        Assert.Equal("PotionCommotion", GameScene.Loading());
    }
}
