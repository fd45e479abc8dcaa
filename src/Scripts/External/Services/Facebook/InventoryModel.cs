/*
 * Holds the player's owned items by type, with a separate count per item. It rebuilds both from a
 * saved string when constructed and writes them back after every change. The constructor's order
 * matters. The quantity map must exist before loaded entries are counted. Counting runs on the raw
 * lists before duplicates are collapsed, and the collapsed lists then trim the library's reward
 * pool. Moshlings are rebuilt last, from the moshling library rather than from the saved string.
 * Item lists hold each model once while _itemsQuantity carries how many are owned, and
 * SaveInventory expands them back by repeating IDs. The item library supplies models, random
 * rewards and the known-item store behind the new-items tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using SimpleJSON;

public class InventoryModel
{
    /// <summary>
    /// Each owned model appears once per type list; how many are owned lives in _itemsQuantity, so
    /// list membership alone does not give a count.
    /// </summary>
    public Dictionary<ItemType, List<ItemModel>> items { get; private set; }
    public List<GiftModel> GiftInbox = new List<GiftModel>();

    /// <summary>
    /// Keyed by model instance; an entry is removed when its count reaches zero, so a missing key
    /// reads as zero in ItemQuantity.
    /// </summary>
    Dictionary<ItemModel, int> _itemsQuantity;
    /// <summary>
    /// Rebuilt from scratch by GetNewTabItemList; ConsumeItem also drops an item here once its
    /// count runs out.
    /// </summary>
    List<ItemModel> _newTabItems = new List<ItemModel>();
    /// <summary>
    /// Food models whose IDs appear in the recipe config, filled once by LoadRecipeList.
    /// </summary>
    List<ItemModel> _recipesList = new List<ItemModel>();
    ItemLibrary _library;
    MoshlingLibrary _moshlingLibrary;

    /// <summary>
    /// Set while loading whenever a saved entry had to be dropped; the constructor then rewrites
    /// the save and sends an analytic event.
    /// </summary>
    bool _hasErrorCorrection;

    public InventoryModel(string serializedData, MoshlingLibrary moshlingLibrary, ItemLibrary itemLibrary, MoshlingModel adoptedMoshling, string serializedTreehouseMoshlings)
    {
        _library = itemLibrary;
        _moshlingLibrary = moshlingLibrary;

        InitInventory();
        // Must exist before InitItemOccurrences and LoadMoshlingInventory, which both write to it.
        _itemsQuantity = new Dictionary<ItemModel, int>();

        Dictionary<ItemType, List<ItemModel>> itemsWithDuplicates = LoadItemsInventory(serializedData);
        // Counts run over the lists that still hold repeats, so an ID saved three times gives a
        // quantity of 3 before the lists collapse to one entry.
        InitItemOccurrences(itemsWithDuplicates);
        RemoveDuplicatesItem(itemsWithDuplicates);

        // Follows deduplication so that each owned item is offered to the reward-pool trimming
        // once.
        _library.SetupAvailableItems(items);

        LoadRecipeList();

        // This clears the MOSHLING list first, so any moshling entries loaded above are replaced.
        LoadMoshlingInventory(moshlingLibrary, serializedTreehouseMoshlings);

        itemsWithDuplicates.Clear();
        itemsWithDuplicates = null;

        //Temporary fix for wrong/missing data.
        if (_hasErrorCorrection)
        {
            Debug.LogError("[InventoryModel] Did some Error corrections !");
            // Rewriting the save without the dropped entries means the same corrections are not
            // repeated on the next load.
            SaveInventory();
            Dictionary<string, object> analyticParams = new Dictionary<string, object>();
            analyticParams.Add("InventoryModelCorrection", 0);
            Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.inventorymodel_correction, analyticParams, null));
        }
    }



    /// <summary>
    /// Returns the previous favourite as one moshling in stock, skipping a null model and moshling
    /// ID 10000, the same ID LoadMoshlingInventory and RemoveFavoriteMoshlingFromInventory leave
    /// out.
    /// </summary>
    public void AddFavoriteMoshlingBackToInventory(MoshlingModel oldFavouriteMoshling)
    {
        if (oldFavouriteMoshling != null && oldFavouriteMoshling.moshlingInfo.moshlingID != 10000)
            AddItem(GetItemModel(ItemType.MOSHLING, oldFavouriteMoshling.moshlingInfo.moshlingID));
    }
    /// <summary>
    /// Creates the type lists up front so GetNewItems and ConsumeItem can index these types without
    /// a key check; TREASURE_CHEST is not among them and only appears if the save contains it.
    /// </summary>
    void InitInventory()
    {
        Debug.Log("[ItemInventory] InitInventory");
        items = new Dictionary<ItemType, List<ItemModel>>();
        items.Add(ItemType.FOOD, new List<ItemModel>());
        items.Add(ItemType.FURNITURE, new List<ItemModel>());
        items.Add(ItemType.DECORATION_DOOR, new List<ItemModel>());
        items.Add(ItemType.DECORATION_FLOOR, new List<ItemModel>());
        items.Add(ItemType.DECORATION_WALL, new List<ItemModel>());
        items.Add(ItemType.DECORATION_WINDOW, new List<ItemModel>());
        items.Add(ItemType.HOME_UPGRADE_FLOOR, new List<ItemModel>());
        items.Add(ItemType.HOME_UPGRADE_COLOUR, new List<ItemModel>());
        items.Add(ItemType.POTION, new List<ItemModel>());
        items.Add(ItemType.MOSHLING, new List<ItemModel>());
    }

    /// <summary>
    /// Parses the saved form type-id,id,...#type-id,... into model lists that keep repeats; for
    /// example "4-2,2,7" yields the library models at positions 2, 2 and 7 of that type. Stored IDs
    /// serve as positions in the library list, so an ID outside that list, an empty ID or an empty
    /// type field is dropped and flags error correction.
    /// </summary>
    private Dictionary<ItemType, List<ItemModel>> LoadItemsInventory(string serializedData)
    {
        Debug.Log("[InventoryModel] LoadItemsInventory");
        Dictionary<ItemType, List<ItemModel>> itemsWithDuplicates = new Dictionary<ItemType, List<ItemModel>>();
        if (!string.IsNullOrEmpty(serializedData))
        {
            string[] items = serializedData.Split('#');
            foreach (string item in items)
            {
                string[] typeItemData = item.Split('-');
                string typeValue = typeItemData[0];
                if (!string.IsNullOrEmpty(typeValue))
                {
                    // The type number is cast straight to ItemType; types the library has no list
                    // for are skipped.
                    ItemType type = (ItemType)int.Parse(typeValue);
                    if (IsValidIdType(type))
                    {
                        List<ItemModel> itemsByType = new List<ItemModel>();
                        // A type saved with no items has no '-' part (SaveInventory trims it), so
                        // it loads as an empty list.
                        if (typeItemData.Length > 1)
                        {
                            string[] itemIds = typeItemData[1].Split(',');
                            foreach (string itemId in itemIds)
                            {
                                if (!string.IsNullOrEmpty(itemId))
                                {
                                    int parsedItemId = int.Parse(itemId);
                                    if (parsedItemId >= 0 && parsedItemId < _library.items[type].Count)
                                        itemsByType.Add(_library.items[type][parsedItemId]);
                                    else
                                        _hasErrorCorrection = true;
                                }
                                else
                                    _hasErrorCorrection = true;
                            }
                        }

                        itemsWithDuplicates.Add(type, itemsByType);
                    }

                    else if (type != ItemType.MOSHLING)
                        _hasErrorCorrection = true;
                }
                else
                    _hasErrorCorrection = true;
            }
        }
        return itemsWithDuplicates;
    }

    private bool IsValidIdType(ItemType itemType)
    {
        return _library.items.ContainsKey(itemType);
    }

    /// <summary>
    /// Each obtained moshling other than ID 10000 is stocked at its Amount minus the copies placed
    /// in treehouse rooms. For example, Amount 3 with two placed gives 1, and a result of 0 leaves
    /// it out. The favourite moshling is then consumed once, which also saves the inventory.
    /// </summary>
    public void LoadMoshlingInventory(MoshlingLibrary moshlingLibrary, string serializedTreehouseMoshlings)
    {
        Debug.Log("[InventoryModel] LoadMoshlingInventory");
        if (items.ContainsKey(ItemType.MOSHLING))
            items[ItemType.MOSHLING].Clear();

        Dictionary<int, int> moshlingsInRoom = GetMoshlingsInRoom(serializedTreehouseMoshlings);

        for (int i = 0; i < moshlingLibrary.MoshlingObtained.Count; i++)
        {
            ItemModel itemModel = moshlingLibrary.GetMoshlingModel(moshlingLibrary.MoshlingObtained[i]).MoshlingItemModel;
            if (itemModel.itemID != 10000)
            {
                int quantity = moshlingLibrary.GetMoshlingModel(moshlingLibrary.MoshlingObtained[i]).Amount;

                if (moshlingsInRoom.ContainsKey(itemModel.itemID))
                {
                    quantity -= moshlingsInRoom[itemModel.itemID];
                }

                if (quantity != 0)
                {
                    items[ItemType.MOSHLING].Add(itemModel);
                    // Assigns rather than adds, so calling this again sets moshling counts fresh
                    // instead of stacking them.
                    if (_itemsQuantity.ContainsKey(itemModel))
                        _itemsQuantity[itemModel] = quantity;
                    else
                        _itemsQuantity.Add(itemModel, quantity);
                }
            }
        }

        if (moshlingLibrary.favouriteMoshling != null)
            RemoveFavoriteMoshlingFromInventory(moshlingLibrary.favouriteMoshling);
    }

    private void RemoveFavoriteMoshlingFromInventory(MoshlingModel favouriteMoshling)
    {
        if (favouriteMoshling.moshlingInfo.moshlingID != 10000)
            ConsumeItem(GetItemModel(ItemType.MOSHLING, favouriteMoshling.moshlingInfo.moshlingID));
    }

    /// <summary>
    /// Counts placed moshlings from a comma-separated ID list in which -1 is skipped; "5,-1,5,8"
    /// gives {5: 2, 8: 1}.
    /// </summary>
    private Dictionary<int, int> GetMoshlingsInRoom(string serializedTreehouseMoshlings)
    {
        Dictionary<int, int> moshlingsInRoom = new Dictionary<int, int>();

        if (!string.IsNullOrEmpty(serializedTreehouseMoshlings))
        {
            List<string> moshlingValueStrings = serializedTreehouseMoshlings.Split(',').ToList();
            for (int i = 0; i < moshlingValueStrings.Count; i++)
            {
                int moshlingId = int.Parse(moshlingValueStrings[i]);
                if (moshlingId != -1)
                {
                    if (moshlingsInRoom.ContainsKey(moshlingId))
                    {
                        moshlingsInRoom[moshlingId] += 1;
                    }
                    else
                    {
                        moshlingsInRoom.Add(moshlingId, 1);
                    }
                }
            }
        }

        return moshlingsInRoom;
    }

    /// <summary>
    /// Replaces each loaded type's list with its distinct models in first-seen order; types absent
    /// from the save keep the empty lists from InitInventory.
    /// </summary>
    private void RemoveDuplicatesItem(Dictionary<ItemType, List<ItemModel>> itemsWithDuplicates)
    {
        foreach (var type in itemsWithDuplicates.Keys)
        {
            List<ItemModel> itemsSet = new List<ItemModel>();
            foreach (ItemModel itemModel in itemsWithDuplicates[type])
            {
                if (!itemsSet.Contains(itemModel))
                    itemsSet.Add(itemModel);
            }
            items[type] = itemsSet;
        }
    }
    private void InitItemOccurrences(Dictionary<ItemType, List<ItemModel>> itemsWithDuplicates)
    {
        foreach (var type in itemsWithDuplicates.Keys)
        {
            foreach (ItemModel itemModel in itemsWithDuplicates[type])
            {
                IncreaseItemQuantity(itemModel);
            }
        }
    }
    void IncreaseItemQuantity(ItemModel itemModel)
    {
        if (_itemsQuantity.ContainsKey(itemModel))
            _itemsQuantity[itemModel] = _itemsQuantity[itemModel] + 1;
        else
            _itemsQuantity.Add(itemModel, 1);
    }
    /// <summary>
    /// Dropping the key at zero keeps ItemQuantity at 0 and keeps SaveInventory from writing the
    /// item; a model with no entry is left unchanged.
    /// </summary>
    void DecreaseItemQuantity(ItemModel itemModel)
    {
        if (_itemsQuantity.ContainsKey(itemModel))
        {
            _itemsQuantity[itemModel] = _itemsQuantity[itemModel] - 1;
            if (_itemsQuantity[itemModel] == 0)
                _itemsQuantity.Remove(itemModel);
        }
    }
    /// <summary>
    /// Checks list membership, not the count.
    /// </summary>
    public bool HasItem(ItemModel itemModel)
    {
        return items.ContainsKey(itemModel.type) && items[itemModel.type].Contains(itemModel);
    }

    /// <summary>
    /// Picks a type through ChooseRandomItemType, then an ID from that type's reward pool, and
    /// returns the library model at that position.
    /// </summary>
    public ItemModel RequestRandomItem()
    {
        ItemType itemType = _library.ChooseRandomItemType();
        int itemId = _library.ChooseRandomItemID(itemType);
        Debug.LogWarning("Chosen reward will be " + itemType + " " + itemId);
        return _library.items[itemType][itemId];
    }

    public ItemModel RequestRandomFurniture()
    {
        int itemId = _library.ChooseRandomItemID(ItemType.FURNITURE);
        return _library.items[ItemType.FURNITURE][itemId];
    }
    public ItemModel RequestRandomItemByType(ItemType itemType)
    {
        int itemId = _library.ChooseRandomItemID(itemType);
        return _library.items[itemType][itemId];
    }
    /// <summary>
    /// Draws from the recipe food list built at construction.
    /// </summary>
    public ItemModel RequestRandomRecipeFood()
    {
        return _recipesList.RandomValue();
    }
    /// <summary>
    /// Moshlings are looked up in the moshling library by ID; other types use the ID as a position
    /// in the library list and give null when it is past the end or the type is unknown.
    /// </summary>
    public ItemModel GetItemModel(ItemType itemType, int itemID)
    {
        if (itemType == ItemType.MOSHLING)
            return _moshlingLibrary.GetMoshlingModel(itemID).MoshlingItemModel;

        if (_library.items.ContainsKey(itemType))
        {
            if (itemID < _library.items[itemType].Count)
                return _library.items[itemType][itemID];
            else
                return null;
        }
        else
            return null;
    }

    /// <summary>
    /// Matches by exact name within the library list of the given type; null if none matches.
    /// </summary>
    public ItemModel GetWallpaperItemModel(ItemType itemType, string itemName)
    {
        List<ItemModel> wallpaperList = _library.items[itemType];
        for (int i = 0; i < wallpaperList.Count; i++)
        {
            if (wallpaperList[i].name == itemName)
                return wallpaperList[i];
        }
        return null;
    }

    /// <summary>
    /// Creates the type list if missing, raises the count, adds the model only once, then saves;
    /// adding a held item again leaves one list entry with count 2.
    /// </summary>
    public void AddItem(ItemModel itemModel)
    {
        Debug.Log("[InventoryModel] AddItem");
        if (!items.ContainsKey(itemModel.type))
        {
            items.Add(itemModel.type, new List<ItemModel>());
        }
        IncreaseItemQuantity(itemModel);
        if (!items[itemModel.type].Contains(itemModel))
            items[itemModel.type].Add(itemModel);
        SaveInventory();
    }
    public void AddItem(ItemType itemType, int itemID)
    {
        ItemModel item = GetItemModel(itemType, itemID);
        AddItem(item);
    }
    /// <summary>
    /// Like AddItem but places a newly owned item at index; an item already held only gains count
    /// and keeps its place.
    /// </summary>
    public void InsertItem(ItemType itemType, int index, int itemID)
    {
        if (!items.ContainsKey(itemType))
        {
            items.Add(itemType, new List<ItemModel>());
        }
        ItemModel item = GetItemModel(itemType, itemID);
        IncreaseItemQuantity(item);
        if (!items[itemType].Contains(item))
            items[itemType].Insert(index, item);
        SaveInventory();
    }
    /// <summary>
    /// Only checks that the type list exists before resolving the model.
    /// </summary>
    public void ConsumeItem(ItemType itemType, int itemID)
    {
        if (!items.ContainsKey(itemType))
        {
            Debug.Log("Error: Used item does not exist");
            return;
        }
        ItemModel item = GetItemModel(itemType, itemID);
        ConsumeItem(item);
    }

    /// <summary>
    /// Lowers the count, and only when nothing is left removes the model from its list and from the
    /// new tab; saves either way.
    /// </summary>
    public void ConsumeItem(ItemModel itemModel)
    {
        Debug.Log("[InventoryModel] ConsumeItem");
        DecreaseItemQuantity(itemModel);

        if (ItemQuantity(itemModel) < 1)
        {
            items[itemModel.type].Remove(itemModel);
            if (_newTabItems.Contains(itemModel))
                _newTabItems.Remove(itemModel);
        }

        SaveInventory();
    }

    /// <summary>
    /// Writes the inverse of LoadItemsInventory by repeating each ID by its count. For example, a
    /// type holding item 2 twice and item 7 once writes "4-2,2,7", and types are joined with '#'.
    /// </summary>
    public virtual void SaveInventory()
    {
        Debug.Log("[InventoryModel] SaveInventory");
        StringBuilder sb = new StringBuilder();
        foreach (var itemTypeKey in items.Keys)
        {
            sb.Append((int)itemTypeKey);
            sb.Append("-");
            foreach (ItemModel itemModel in items[itemTypeKey])
            {
                int quantity = ItemQuantity(itemModel);
                for (int i = 0; i < quantity; i++)
                {
                    sb.Append(itemModel.itemID);
                    sb.Append(",");
                }
            }
            // Drops the trailing comma, or the '-' when the type wrote no IDs, so an empty type is
            // saved as just its number.
            if (sb.Length > 0)
                sb.Length--;
            sb.Append("#");
        }
        // Drops the final '#'.
        if (sb.Length > 0)
            sb.Length--;
        PersistanceSystem.PersistData(PersistanceKey.ITEM_INVENTORY, sb.ToString());
    }

    public int ItemQuantity(ItemModel itemModel)
    {
        if (_itemsQuantity.ContainsKey(itemModel))
            return _itemsQuantity[itemModel];
        else
            return 0;

    }

    /// <summary>
    /// Reads recipeID values from the recipes config and keeps the food models whose itemID appears
    /// there, in library order.
    /// </summary>
    void LoadRecipeList()
    {
        List<ItemModel> tempFoodList = _library.items[ItemType.FOOD];
        JSONArray recipesData = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("flicknmix-recipes"))["recipes"].AsArray;
        List<int> tempIDList = new List<int>();
        for (int i = 0; i < recipesData.Count; i++)
            tempIDList.Add(recipesData[i]["recipeID"].AsInt);

        for (int i = 0; i < tempFoodList.Count; i++)
        {
            if (tempIDList.Contains(tempFoodList[i].itemID))
                _recipesList.Add(tempFoodList[i]);
        }
    }

    /// <summary>
    /// Runs only while the known-item store has no types, seeding it from the current room
    /// decorations and every owned item.
    /// </summary>
    public void FirstTimeSetupOfKnowList(TreehouseModel treehouseModel)
    {
        if (_library.knownItemsAmount() == 0)
        {
            Debug.Log("[ItemInventory] FirstTimeSetupOfKnowList");
            AddAllTreehouseItemsToKnownItems(treehouseModel);
            AddInventoryItemsToKnownItems();
        }
    }

    /// <summary>
    /// For each room, resolves its background, floor, window and door IDs as decoration models and
    /// marks them known.
    /// </summary>
    void AddAllTreehouseItemsToKnownItems(TreehouseModel treehouseModel)
    {
        for (int i = 0; i < treehouseModel.rooms.Count; i++)
        {
            _library.AddItemToKnownItemsList(GetItemModel(ItemType.DECORATION_WALL, treehouseModel.rooms[i].GetBackground()));
            _library.AddItemToKnownItemsList(GetItemModel(ItemType.DECORATION_FLOOR, treehouseModel.rooms[i].GetFloor()));
            _library.AddItemToKnownItemsList(GetItemModel(ItemType.DECORATION_WINDOW, treehouseModel.rooms[i].GetWindow()));
            _library.AddItemToKnownItemsList(GetItemModel(ItemType.DECORATION_DOOR, treehouseModel.rooms[i].GetDoor()));
        }
    }

    void AddInventoryItemsToKnownItems()
    {
        foreach (KeyValuePair<ItemType, List<ItemModel>> entry in items)
        {
            for (int i = 0; i < entry.Value.Count; i++)
            {
                _library.AddItemToKnownItemsList(entry.Value[i]);
            }
        }
    }

    /// <summary>
    /// The list is rebuilt on each call but is the same instance, so a caller holding it sees it
    /// change.
    /// </summary>
    public List<ItemModel> GetNewTabItemList()
    {
        Debug.Log("[ItemInventory] GetNewTabItemList");
        InitNewTabItemList();
        return _newTabItems;
    }

    /// <summary>
    /// Covers the types created in InitInventory except home upgrades and moshlings.
    /// </summary>
    void InitNewTabItemList()
    {
        _newTabItems.Clear();
        GetNewItems(ItemType.FOOD);
        GetNewItems(ItemType.FURNITURE);
        GetNewItems(ItemType.DECORATION_DOOR);
        GetNewItems(ItemType.DECORATION_FLOOR);
        GetNewItems(ItemType.DECORATION_WALL);
        GetNewItems(ItemType.DECORATION_WINDOW);
        GetNewItems(ItemType.POTION);
    }

    void GetNewItems(ItemType itemType)
    {
        for (int i = 0; i < items[itemType].Count; i++)
        {
            ItemModel tempItemModel = items[itemType][i];
            if (tempItemModel.isNewItem)
                _newTabItems.Add(tempItemModel);

        }
    }

    public void AddItemToKnownItemsList(ItemModel itemModel)
    {
        _library.AddItemToKnownItemsList(itemModel);
    }
}
