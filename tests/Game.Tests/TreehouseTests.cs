/*
 * Exercises the treehouse end to end through its scene. Each test resets the game in the
 * constructor and seeds persisted keys inside the callback it passes to Open. It then drives the
 * UI with presses, drags and button clicks, runs the engine for some frames, and checks both the
 * live GameModel and the strings PersistanceSystem saves back. Helpers read private fields by name
 * to reach previews, inventory views and popups, and find moshlings by GameObject name.
 * PastTheRoomIntro and Owns only write save data and are only used inside the setup callback given
 * to Open.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TreehouseScene;
using Object = UnityEngine.Object;

public class TreehouseTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so FreshStart runs before each one and every
    /// test begins from the same starting game.
    /// </summary>
    public TreehouseTests()
    {
        GameHost.FreshStart();
    }

    /// <summary>
    /// Looked up on every access rather than cached, so it follows whichever GameController exists
    /// after a play area reload.
    /// </summary>
    private static GameModel Model { get { return Object.FindObjectOfType<GameController>().GameModel; } }

    private static RoomPreview Preview(int room)
    {
        // Matches rooms on the private _roomNumber field; First throws if no preview for that room
        // is in the scene.
        return Object.FindObjectsOfType<RoomPreview>().First(r => (int)Field(r, "_roomNumber") == room);
    }

    private static InventoryView OpenInventory(TreehouseRoomController room, InventoryType tab)
    {
        ((ChestInventoryButton)Field(room, "_openInventoryButton")).Button.onClick.Invoke();
        // The view is read from the room only after the chest button is clicked, then switched to
        // the requested tab, so callers can press icons in it straight away.
        InventoryView inventory = (InventoryView)Field(room, "_inventoryView");
        OpenTab(inventory, tab);
        return inventory;
    }

    private static int Quantity(ItemType type, int id)
    {
        // Counts the copies of one item the inventory holds, e.g. Quantity(ItemType.MOSHLING, 2)
        // is 1 once moshling 2 has been sent back from a room.
        return Model.InventoryModel.ItemQuantity(Model.InventoryModel.GetItemModel(type, id));
    }

    private static WanderingMoshlingController Moshling(string name)
    {
        // Matches the GameObject name, which these tests compare with names such as "Pookie";
        // throws if none is present.
        return Object.FindObjectsOfType<WanderingMoshlingController>().First(m => m.name == name);
    }

    /// <summary>A player back in a room after the intro visit: room intro seen and the cleaning lesson had, so the
    /// moshlings' needs show.</summary>
    private static void PastTheRoomIntro()
    {
        PersistanceSystem.PersistData(PersistanceKey.TUTORIALS_SEEN, "tutorial_treehouse_room_intro");
        // Built from the saved unlocked-content value, so the two unlocks below start from what
        // the save already holds rather than from nothing.
        LockedContentManager content = new LockedContentManager(PersistanceSystem.GetValueFor(PersistanceKey.UNLOCKED_CONTENT));
        content.UnlockContent(LockedContentType.MoshlingCleaning);
        content.UnlockContent(LockedContentType.Potions);
    }

    /// <summary>The save also holds these moshlings.</summary>
    private static void Owns(params int[] moshlings)
    {
        // A throwaway model is used only to unlock the moshlings; Restart and LoadAllData then
        // reload the save so the running game starts from it.
        GameModel model = new GameModel();
        foreach (int id in moshlings) model.MoshlingLibrary.UnlockNewMoshling(id, model, false);
        GameHost.Restart();
        PersistanceSystem.LoadAllData();
    }

    // Rooms set up from the TreehouseModel, moshlings placed, dragged and removed, locked rooms

    [Fact]
    public void RoomsShowTheirMoshlingsAndAMoshlingPlacedFromTheInventoryIsDraggedBackOut()
    {
        // Room slots are saved as one comma list with -1 for an empty slot; here only the first
        // slot holds moshling 2 (Cutie Pie).
        Open(() => PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "2,-1,-1"));
        Assert.True(((Image[])Field(Preview(0), "_moshlings"))[0].gameObject.activeSelf);
        Assert.False(((Image[])Field(Preview(1), "_moshlings"))[0].gameObject.activeSelf);

        TreehouseRoomController room = EnterRoom(0);
        // Besides Cutie Pie, Flumpy, the favourite that later tests find dirty in this room, also
        // wanders room 0.
        Assert.Equal(new[] { "Cutie Pie", "Flumpy" }, Object.FindObjectsOfType<WanderingMoshlingController>().Select(m => m.name).OrderBy(n => n));
        InventoryView inventory = OpenInventory(room, InventoryType.MOSHLINGS);
        Press(Icon(inventory, 3).transform.position);
        Engine.Run(10);
        Assert.NotNull(Moshling("Pookie"));
        // Pookie (id 3) takes the slot after Cutie Pie, and the saved list now has more entries
        // than the three written at setup.
        Assert.StartsWith("2,3,-1,-1,-1,-1,", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLINGS));

        // Dropping a moshling low at y -4.5 takes it out of the room: the remaining ids shift
        // left, "2,3" becoming "3", and it goes back to the inventory.
        Drag(Standing(Moshling("Cutie Pie")), new Vector3(0f, -4.5f, 0f));
        Engine.Run(10);
        Assert.DoesNotContain(Object.FindObjectsOfType<WanderingMoshlingController>(), m => m.name == "Cutie Pie");
        Assert.StartsWith("3,-1,-1,-1,-1,-1,", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLINGS));
        Assert.Equal(1, Quantity(ItemType.MOSHLING, 2));
        // The open inventory lists moshling 2 again without being reopened.
        Assert.Contains(inventory.GetComponentsInChildren<InventoryItemIconView>(), i => i.itemModel.itemID == 2);
    }

    [Fact]
    public void ALockedRoomTellsHowManyMoshlingsAreMissingAndOpensOnceTheyAreCollected()
    {
        // With this save room 4 shows a count and a lock while room 5, whose slot holds moshling
        // 2, is unlocked.
        Open(() => PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,2,-1,-1"));
        Assert.Equal("8", ((Text)Field(Preview(4), "_moshlingCountLabel")).text);
        Assert.True(((GameObject)Field(Preview(4), "_lockedContainer")).activeSelf);
        Assert.False(((GameObject)Field(Preview(5), "_lockedContainer")).activeSelf);

        ((Button)Field(Preview(4), "_button")).onClick.Invoke();
        Engine.Run(5);
        LockedRoomPopUpView popUp = Object.FindObjectOfType<LockedRoomPopUpView>();
        // Tapping a locked preview opens this popup instead of a room, so no room view exists.
        Assert.Equal("Collect 3 more Moshlings to open this room!", ((Text)Field(popUp, "_bodyLabel")).text);
        Assert.Null(Object.FindObjectOfType<TreehouseRoomView>());
        ((Button)Field(popUp, "_closeBtn")).onClick.Invoke();

        // Unlocks go through the live model, and the Treehouse play area is reloaded so the
        // previews are rebuilt and room 4 can open.
        foreach (int id in new[] { 5, 6, 7 }) Model.MoshlingLibrary.UnlockNewMoshling(id, Model, false);
        GameScene.LoadPlayArea<TreehousePlayAreaController>("Treehouse", null);
        EnterRoom(4);
        Assert.NotNull(Object.FindObjectOfType<TreehouseRoomView>());
        Assert.Equal(4, Model.TreehouseModel.currentRoomIndex);
    }

    [Fact]
    public void AMoshlingPlacedInAFullRoomSwapsOutTheOneThatCameFirst()
    {
        Open(() =>
        {
            // Moshling 5 has to be owned so its icon is in the inventory to place.
            Owns(5);
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "2,3,4");
        });
        TreehouseRoomController room = EnterRoom(0);
        InventoryView inventory = OpenInventory(room, InventoryType.MOSHLINGS);
        // Room 0 is full with 2,3,4, so placing 5 drops the one that came first, 2: the list
        // becomes "3,4,5" and moshling 2 goes back to the inventory.
        Press(Icon(inventory, 5).transform.position);
        Engine.Run(20);

        Assert.Equal(new[] { "Flumpy", "Honey", "Mr. Snoodle", "Pookie" }, Object.FindObjectsOfType<WanderingMoshlingController>().Select(m => m.name).OrderBy(n => n));
        Assert.StartsWith("3,4,5,-1,", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLINGS));
        Assert.Equal(1, Quantity(ItemType.MOSHLING, 2));
    }

    [Fact]
    public void MoshlingsInRoomsGrowHungryAndDirtyAfterTheirWaitAndTheRoomsShowIt()
    {
        Open(() =>
        {
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "2,3,-1");
            // Both request times are set hours in the past (5 for the room moshlings, 7 for the
            // favourite), so the needs are due as soon as the game loads.
            PersistanceSystem.PersistData(PersistanceKey.LAST_NEED_REQUEST, DateTime.Now.AddHours(-5).ToString());
            PersistanceSystem.PersistData(PersistanceKey.LAST_FAV_NEED_REQUEST, DateTime.Now.AddHours(-7).ToString());
        });
        MoshlingLibrary moshlings = Model.MoshlingLibrary;
        // Of the two room moshlings one turns hungry and the other dirty, in either order, so the
        // hungry one is looked up rather than assumed.
        Assert.Equal(new[] { MoshlingNeed.HUNGRY, MoshlingNeed.DIRTY }, new[] { 2, 3 }.Select(id => moshlings.GetMoshlingModel(id).moshlingNeed).OrderBy(n => n));
        Assert.Equal(MoshlingNeed.DIRTY, moshlings.favouriteMoshling.moshlingNeed);
        int hungry = new[] { 2, 3 }.First(id => moshlings.GetMoshlingModel(id).moshlingNeed == MoshlingNeed.HUNGRY);
        // The food key saves "moshling id|requested food id"; the dirty key saves the other
        // moshling, which for ids 2 and 3 is 5 minus the hungry id, e.g. hungry 2 leaves "3".
        Assert.Equal(hungry + "|" + moshlings.GetMoshlingModel(hungry).foodRequested.itemID, PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLING_FOOD));
        Assert.Equal((5 - hungry).ToString(), PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLING_DIRTY));
        // Both needs are in room 0, so its preview shows food and clean icons while room 1 shows
        // no food icon.
        Assert.True(((Image)Field(Preview(0), "_food")).gameObject.activeSelf);
        Assert.True(((Image)Field(Preview(0), "_clean")).gameObject.activeSelf);
        Assert.False(((Image)Field(Preview(1), "_food")).gameObject.activeSelf);
    }

    [Fact]
    public void TheKitchenAndTheEntranceHallShowTheFavouriteAndTheHouseButtonLeadsBack()
    {
        Open(() =>
        {
            // today's hidden eggs: one of them in the entrance hall
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS, ((int)HiddenEggSpot.ENTRANCE_HALL_SPOT_1).ToString());
            PersistanceSystem.PersistData(PersistanceKey.HIDDEN_EGGS_DATE, DateTimeController.ServerTime.AddDays(1).ToString());
        });
        HouseView house = Object.FindObjectOfType<HouseView>();
        ((GroundRoomPreview)Field(house, "_kitchenPreview")).Button.onClick.Invoke();
        Engine.Run(20);
        KitchenView kitchen = Object.FindObjectOfType<KitchenView>();
        Assert.NotNull(kitchen.GetComponentInChildren<MoshlingView>());
        TreehouseUI ui = Object.FindObjectOfType<TreehouseUI>();
        Assert.True(ui.ReturnToHouseButton.gameObject.activeSelf);

        ui.ReturnToHouseButton.onClick.Invoke();
        Engine.Run(2);
        Assert.Null(Object.FindObjectOfType<KitchenView>());
        Assert.True(ui.ReturnToMapButton.gameObject.activeSelf);

        ((GroundRoomPreview)Field(house, "_entrancePreview")).Button.onClick.Invoke();
        Engine.Run(20);
        EntranceHallView hall = Object.FindObjectOfType<EntranceHallView>();
        Assert.NotNull(hall.transform.Find("Favourite").GetComponentInChildren<MoshlingView>());
        // The hall shows the monstars level as plain text, and the egg saved at
        // ENTRANCE_HALL_SPOT_1 shows as that spot's shadow and an EggView.
        Assert.Equal(Model.MonstarModel.monstarsLevel.ToString(), hall.transform.Find("Monstars/Level").GetComponent<Text>().text);
        Assert.True(hall.transform.Find("ENTRANCE_HALL_SPOT_1/Shadow").gameObject.activeSelf);
        Assert.NotNull(hall.GetComponentInChildren<EggView>());
        ui.ReturnToHouseButton.onClick.Invoke();
        Engine.Run(2);
        Assert.Null(Object.FindObjectOfType<EntranceHallView>());
    }

    // Decorating

    [Fact]
    public void FurnitureTappedIntoTheRoomIsSavedWithItAndDraggedBackToTheInventory()
    {
        Open(PastTheRoomIntro);
        TreehouseRoomController room = EnterRoom(0);
        InventoryView inventory = OpenInventory(room, InventoryType.FURNITURE);
        Press(Icon(inventory, 3).transform.position);
        Engine.Run(5);
        // Tapping an icon places the piece at once, with no drag, taking its only copy out of the
        // inventory.
        TreehouseRoomItem placed = Object.FindObjectOfType<TreehouseRoomItem>();
        Assert.Equal(3, placed.itemModel.itemID);
        Assert.Equal(0, Quantity(ItemType.FURNITURE, 3));
        // Each saved piece starts "2§id@". In TREEHOUSE_MODEL rooms are split by ',' and a room's
        // fields by '#', so room 0's record holds "#2§3@".
        Assert.StartsWith("2§3@", Model.TreehouseModel.rooms[0].GetRoomFurniture());
        Assert.Contains("#2§3@", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL).Split(',')[0]);

        // Dragging the piece low into the inventory area removes it: its copy returns and the
        // room's furniture string is empty.
        Drag(placed.transform.position, new Vector3(2f, -4.5f, 0f));
        Engine.Run(5);
        Assert.Null(Object.FindObjectOfType<TreehouseRoomItem>());
        Assert.Equal(1, Quantity(ItemType.FURNITURE, 3));
        Assert.Equal("", Model.TreehouseModel.rooms[0].GetRoomFurniture());
    }

    [Fact]
    public void ARoomWithTenPiecesOfFurnitureTakesNoMore()
    {
        // Ten pieces of furniture id 0, each "2§0@0@0" joined by '~', the same form
        // GetRoomFurniture gives back.
        string furniture = string.Join("~", Enumerable.Repeat("2§0@0@0", 10));
        Open(() =>
        {
            PastTheRoomIntro();
            string[] rooms = PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL).Split(',');
            // Room 0's '#' fields: the furniture list is the seventh, and the last, 0, is the poo
            // amount.
            rooms[0] = "0#1#1#1#1#0#" + furniture + "##False#0";
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MODEL, rooms, ",");
        });
        TreehouseRoomController room = EnterRoom(0);
        Assert.Equal(10, Object.FindObjectsOfType<TreehouseRoomItem>().Length);
        InventoryView inventory = OpenInventory(room, InventoryType.FURNITURE);
        // An eleventh piece is refused: the limit popup opens, nothing is placed, the item stays
        // in the inventory and the furniture string is unchanged.
        Press(Icon(inventory, 3).transform.position);
        Engine.Run(5);

        GameObject limitReached = (GameObject)Field(room, "_furnitureLimitReachedPopup");
        Assert.True(limitReached.activeSelf);
        Assert.Equal(10, Object.FindObjectsOfType<TreehouseRoomItem>().Length);
        Assert.Equal(1, Quantity(ItemType.FURNITURE, 3));
        Assert.Equal(furniture, Model.TreehouseModel.rooms[0].GetRoomFurniture());
        ((Button)Field(room, "_closeWarningButton")).onClick.Invoke();
        Assert.False(limitReached.activeSelf);
    }

    [Fact]
    public void WallpaperDoorWindowAndFloorReplaceTheRoomsOwnWhichGoBackToTheInventory()
    {
        Open();
        TreehouseRoomController room = EnterRoom(0);
        InventoryView inventory = OpenInventory(room, InventoryType.WALLPAPERS);
        foreach ((InventoryType tab, int id) in new[] { (InventoryType.WALLPAPERS, 16), (InventoryType.DOORS, 2), (InventoryType.WINDOWS, 6), (InventoryType.FLOORS, 0) })
        {
            // The tab is switched before each press so the pressed id is taken from that tab's
            // icons.
            OpenTab(inventory, tab);
            Press(Icon(inventory, id).transform.position);
            Engine.Run(20);
        }

        TreehouseRoomModel model = Model.TreehouseModel.rooms[0];
        // Window 6 is a full-height window, so the view shows _windowFullHeight and hides _window.
        Assert.Equal((16, 2, 6, true, 0), (model.GetBackground(), model.GetDoor(), model.GetWindow(), model.GetFullHeightWindow(), model.GetFloor()));
        // After the room's first field, the record saves wallpaper, door, window and floor in that
        // order: 16, 2, 6, 0.
        Assert.StartsWith("0#16#2#6#0#", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL));
        TreehouseRoomView view = Object.FindObjectOfType<TreehouseRoomView>();
        Assert.True(((Image)Field(view, "_windowFullHeight")).gameObject.activeSelf);
        Assert.False(((Image)Field(view, "_window")).gameObject.activeSelf);
        // Each new piece leaves the inventory and the one it replaced returns: wallpaper 16 out
        // and 1 back, window 6 out and 1 back.
        Assert.Equal((0, 1, 0, 1), (Quantity(ItemType.DECORATION_WALL, 16), Quantity(ItemType.DECORATION_WALL, 1), Quantity(ItemType.DECORATION_WINDOW, 6), Quantity(ItemType.DECORATION_WINDOW, 1)));
    }

    [Fact]
    public void AnotherHomeUsedFromTheHomesInventoryReloadsTheHouseInItsColour()
    {
        // Adds home 1 by rewriting the saved "#12-2#" inventory entry to "#12-2,1#".
        Open(() => PersistanceSystem.PersistData(PersistanceKey.ITEM_INVENTORY, PersistanceSystem.GetValueFor(PersistanceKey.ITEM_INVENTORY).Replace("#12-2#", "#12-2,1#")));
        Assert.Equal(new Color(0.5f, 0f, 0.5f), WallColour());
        TreehousePlayAreaController treehouse = Object.FindObjectOfType<TreehousePlayAreaController>();
        InventoryView homes = (InventoryView)Field(treehouse, "_inventoryView");
        // Although the save holds homes 2 and 1, the homes inventory lists only id 1.
        Assert.Equal(new[] { 1 }, homes.GetComponentsInChildren<InventoryItemIconView>(true).Select(i => i.itemModel.itemID));

        ((HomeInventoryButton)Field(treehouse, "_homeInventoryButton")).Button.onClick.Invoke();
        Engine.Run(10);
        Press(Icon(homes, 1).transform.position);
        // Using a home reloads the play area, so the saved colour id and the wall colour are
        // checked only after it is back.
        GameScene.WaitForPlayArea<TreehousePlayAreaController>();
        Assert.Equal("1", PersistanceSystem.GetValueFor(PersistanceKey.EQUIPPED_HOME_COLOUR));
        Assert.Equal(Color.blue, WallColour());
    }

    private static Color WallColour()
    {
        // The colour is read from the private _wallSprite of the first HouseFloor under the house.
        HouseFloor floor = Object.FindObjectOfType<HouseView>().GetComponentInChildren<HouseFloor>();
        return ((SpriteRenderer)Field(floor, "_wallSprite")).color;
    }

    // Care

    [Fact]
    public void FoodFedToTheFavouriteRaisesHappinessTwiceItsWorthAndTheHappinessIsSaved()
    {
        // The food entry "1-0,7" holds one copy of food 7, the item fed to the favourite.
        Open(() => PersistanceSystem.PersistData(PersistanceKey.ITEM_INVENTORY, "1-0,7#2-0,3#3-0,2#4-0#5-16,17#6-7,0#12-2"));
        int happiness = Model.HappinessModel.TotalHappiness;
        TreehouseRoomController room = EnterRoom(0);
        InventoryView inventory = OpenInventory(room, InventoryType.FOOD);
        Press(Icon(inventory, 7).transform.position);
        Engine.Run(20);

        // The food is worth 5 happiness, doubled for the favourite, so the total rises by 10 and
        // the favourite's need clears.
        Assert.Equal(happiness + 10, Model.HappinessModel.TotalHappiness);
        Assert.Equal(MoshlingNeed.NONE, Model.MoshlingLibrary.favouriteMoshling.moshlingNeed);
        Assert.Equal(0, Quantity(ItemType.FOOD, 7));
        // The saved happiness value starts with the new total, followed by "#False#".
        Assert.StartsWith((happiness + 10) + "#False#", PersistanceSystem.GetValueFor(PersistanceKey.MOSHLING_HAPPINESS));
        Assert.True(Model.LockedContentManager.IsUnlocked(LockedContentType.TreehouseFurniture));
    }

    [Fact]
    public void AHungryMoshlingTappedWithTwoHomesOwnedEatsOnlyTheFoodItAskedForAndGivesRox()
    {
        Open(() =>
        {
            PastTheRoomIntro();
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLINGS, "2,-1,-1");
            // Cutie Pie (2) has asked for food 1, saved as "moshling|food".
            PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLING_FOOD, "2|1");
            PersistanceSystem.PersistData(PersistanceKey.ITEM_INVENTORY, PersistanceSystem.GetValueFor(PersistanceKey.ITEM_INVENTORY).Replace("#12-2#", "#12-2,1#"));
        });
        TreehouseRoomController room = EnterRoom(0);
        WanderingMoshlingController cutiePie = Moshling("Cutie Pie");
        Assert.Equal(1, cutiePie.foodRequested.itemID);
        Vector3 bubble = cutiePie.GetComponentInChildren<FeedBubbleView>().transform.position;
        ((ChestInventoryButton)Field(room, "_openInventoryButton")).Button.onClick.Invoke();
        InventoryView inventory = (InventoryView)Field(room, "_inventoryView");
        Engine.Run(12);
        Press(Standing(cutiePie));
        // Tapping the hungry moshling while the inventory is open switches it to the FOOD tab.
        Assert.Equal(InventoryType.FOOD, ((InventoryTab)Field(inventory, "_currentTab")).InventoryType);
        int rox = Model.CurrencyModelRox.totalCurrency;

        // Food 0 is not the one asked for: dropped on the bubble it stays in the inventory and the
        // moshling remains hungry.
        Drag(Icon(inventory, 0).transform.position, bubble);
        Engine.Run(5);
        Assert.Equal(1, Quantity(ItemType.FOOD, 0));
        Assert.True(cutiePie.isHungry);

        // The requested food 1 is eaten: its copy is used up, the food key is emptied and 5 rox
        // are paid.
        Drag(Icon(inventory, 1).transform.position, bubble);
        Engine.Run(5);
        Assert.Equal(0, Quantity(ItemType.FOOD, 1));
        Assert.False(cutiePie.isHungry);
        Assert.Equal("", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLING_FOOD));
        Assert.Equal(rox + 5, Model.CurrencyModelRox.totalCurrency);
    }

    [Fact]
    public void ADirtyFavouriteIsScrubbedCleanWithTheSponge()
    {
        Open(() => PersistanceSystem.PersistData(PersistanceKey.TUTORIALS_SEEN, "tutorial_treehouse_room_intro"));
        TreehouseRoomController room = EnterRoom(0);
        Assert.Equal(MoshlingNeed.DIRTY, Model.MoshlingLibrary.favouriteMoshling.moshlingNeed);
        Assert.NotNull(Moshling("Flumpy").GetComponentInChildren<CleanBubbleView>());
        int rox = Model.CurrencyModelRox.totalCurrency;

        // Tapping the dirty favourite opens the cleaning view; a ten-step drag from x -5 to 5
        // scrubs it.
        Press(Standing(Moshling("Flumpy")));
        TreehouseCleaningView cleaning = (TreehouseCleaningView)Field(room, "_cleaningView");
        Assert.True(cleaning.gameObject.activeSelf);
        Drag(new Vector3(-5f, 1f, 0f), new Vector3(5f, 1f, 0f), 10);
        Engine.Run(10);

        Assert.False(cleaning.gameObject.activeSelf);
        Assert.Equal(MoshlingNeed.NONE, Model.MoshlingLibrary.favouriteMoshling.moshlingNeed);
        Assert.Null(Moshling("Flumpy").GetComponentInChildren<CleanBubbleView>());
        // Cleaning pays 3 rox, closes the view and leaves global dragging enabled.
        Assert.Equal(rox + 3, Model.CurrencyModelRox.totalCurrency);
        Assert.True(DraggableObject.globalDraggingEnabled);
    }

    [Fact]
    public void PooThatPiledUpWhileAwayIsTappedAwayForRoxAndTheRoomRemembersIt()
    {
        // Five hours away piles up 4 poos in every room.
        Open(() => PersistanceSystem.PersistData(PersistanceKey.LAST_POO_REQUEST, DateTime.Now.AddHours(-5).ToString()));
        Assert.True(Model.TreehouseModel.rooms.All(r => r.GetPooAmount() == 4));
        Assert.True(((Image)Field(Preview(0), "_poo")).gameObject.activeSelf);
        EnterRoom(0);
        TreehouseDirt[] dirt = Object.FindObjectsOfType<TreehouseDirt>();
        Assert.Equal(4, dirt.Length);
        int rox = Model.CurrencyModelRox.totalCurrency;

        foreach (TreehouseDirt poo in dirt)
            if (poo != null) Press(poo.transform.position);
        Engine.Run(15);
        Assert.Empty(Object.FindObjectsOfType<TreehouseDirt>());
        Assert.Equal(0, Model.TreehouseModel.rooms[0].GetPooAmount());
        // Room 0's record ends with its poo amount, now "#0".
        Assert.EndsWith("#0", PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MODEL).Split(',')[0]);
        // Four poos at 3 rox each give 12.
        Assert.Equal(rox + 12, Model.CurrencyModelRox.totalCurrency);
    }
}
