/*
 * Builds the item catalogue from the "items" config and keeps three views derived from it. The
 * first is a reward pool of item IDs per type. The second holds rarity buckets per group for prize
 * draws. The third is the set of item IDs the player has seen, read from and written to persistent
 * storage. The constructor loads the catalogue first, then marks known items, then fills the
 * rarity buckets, since both later steps read the models it creates. After loading, the inventory
 * calls SetupAvailableItems to trim owned limited items from the pool, and draws rewards through
 * ChooseRandomItemType and ChooseRandomItemID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;


public class ItemLibrary
{
    /// <summary>
    /// Number of reward-pool entries a unique item gets; other items get one.
    /// </summary>
    const int LIMITED_AMOUNT = 5;

    /// <summary>
    /// Per type, models in config order; callers use an item's ID as its position in this list.
    /// </summary>
    public Dictionary<ItemType, List<ItemModel>> items { get; private set; }
    private const string _filePath = "Config/ItemConfig";
    /// <summary>
    /// Reward pool: per type, item IDs repeated by weight, from which draws are uniform over
    /// entries.
    /// </summary>
    Dictionary<ItemType, List<int>> availableInItemEggs;

    /// <summary>
    /// Per type, IDs of items the player has already seen.
    /// </summary>
    Dictionary<ItemType, List<int>> _knownItems;
    /// <summary>
    /// Rarity buckets for the groups FOOD, FURNITURE and DECORATION, where DECORATION merges the
    /// four decoration types.
    /// </summary>
    Dictionary<ItemType, Dictionary<ItemRarety, List<ItemModel>>> _itemsPerRariy;

    

    public ItemLibrary()
    {
        JSONNode itemsConfigData = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("items"));
        items = new Dictionary<ItemType, List<ItemModel>>();
        availableInItemEggs = new Dictionary<ItemType, List<int>>();
        // The decorations array is read four times, so each decoration config entry becomes one
        // model in each of the four decoration types, each with rarity read from its own key.
        JSONArray decorationsItems = itemsConfigData["decorations"].AsArray;
        AddItemsToLibrary(decorationsItems, ItemType.DECORATION_WALL);
        AddItemsToLibrary(decorationsItems, ItemType.DECORATION_FLOOR);
        AddItemsToLibrary(decorationsItems, ItemType.DECORATION_WINDOW);
        AddItemsToLibrary(decorationsItems, ItemType.DECORATION_DOOR);
        AddItemsToLibrary(itemsConfigData["furniture"].AsArray, ItemType.FURNITURE);
        JSONArray homeUpgradeItems = itemsConfigData["homeUpgrades"].AsArray;
        AddItemsToLibrary(homeUpgradeItems, ItemType.HOME_UPGRADE_FLOOR);
        AddItemsToLibrary(homeUpgradeItems, ItemType.HOME_UPGRADE_COLOUR);
        AddItemsToLibrary(itemsConfigData["food"].AsArray, ItemType.FOOD);
        AddItemsToLibrary(itemsConfigData["potions"].AsArray, ItemType.POTION);

        AddItemsToLibrary(itemsConfigData["treasureChests"].AsArray, ItemType.TREASURE_CHEST);

        // Must follow the catalogue load because it flags models in items as not new.
        ParseNewItemsStatus();

        // Runs last because the buckets hold the models created above.
        InitItemLibrarySubLists();
    }

    /// <summary>
    /// Builds one model per config entry and adds its ID to the reward pool. A missing happiness
    /// defaults to 1 and -1 becomes 0. An entry with no "seasonal" value, or one equal to the
    /// current season ID, reads its rarity; any other seasonal entry is LOCKED. A unique entry
    /// enters the pool 5 times.
    /// </summary>
    void AddItemsToLibrary(JSONArray JsonArray, ItemType type)
    {
        string seasonalID = SeasonalEventManager.Instance.SeasonID;
        items.Add(type, new List<ItemModel>());
        availableInItemEggs.Add(type, new List<int>());
        foreach (JSONNode itemNode in JsonArray)
        {
            int itemID = itemNode["id"].AsInt;
            int happiness = itemNode["happiness"] != null ? itemNode["happiness"].AsInt : 1;

            if (happiness == -1) { happiness = 0; }
            string sprite = (string)itemNode["sprite"];
            string itemName = (string)itemNode["name"];
            bool fullWindow = itemNode["fullWindow"].AsBool;
            bool isUnique = itemNode["unique"].AsBool;
            // True only for entries tagged with the current season, while the next flag is also
            // true for untagged entries.
            bool isSeasonal = itemNode["seasonal"] != null && itemNode["seasonal"].Value == seasonalID;
            bool isActiveSeasonalItem = itemNode["seasonal"] == null || isSeasonal;
            int unlockLevel = itemNode["monstarUnlockLevel"].AsInt;
            ItemRarety rarety = ItemRarety.LOCKED;
            if (isActiveSeasonalItem)
            {
                switch (type)
                {
                    case ItemType.DECORATION_DOOR:
                        rarety = StringToItemRarety((string)itemNode["door-rarety"]);
                        break;
                    case ItemType.DECORATION_FLOOR:
                        rarety = StringToItemRarety((string)itemNode["floor-rarety"]);
                        break;
                    case ItemType.DECORATION_WALL:
                        rarety = StringToItemRarety((string)itemNode["wall-rarety"]);
                        break;
                    case ItemType.DECORATION_WINDOW:
                        rarety = StringToItemRarety((string)itemNode["window-rarety"]);
                        break;
                    default:
                        rarety = StringToItemRarety((string)itemNode["rarety"]);
                        break;
                }
            }

            ItemModel itemModel = new ItemModel(type, itemID, sprite, itemName, fullWindow, isUnique, rarety, happiness,
                isSeasonal, unlockLevel);
            items[type].Add(itemModel);

            int limited = isUnique ? LIMITED_AMOUNT : 1;
            for (int i = 0; i < limited; i++)
            {
                availableInItemEggs[type].Add(itemID);
            }
        }
    }

    /// <summary>
    /// Reads the known-item store in the same type-id,...#... format the inventory uses and flags
    /// each listed model as not new, using IDs as list positions.
    /// </summary>
    private void ParseNewItemsStatus()
    {
        string itemStatus = PersistanceSystem.GetValueFor(PersistanceKey.KNOWN_ITEM);
        _knownItems = new Dictionary<ItemType, List<int>>();

        if (!string.IsNullOrEmpty(itemStatus))
        {
            string[] types = itemStatus.Split('#');
            foreach (string typeValue in types)
            {
                string[] typeItemData = typeValue.Split('-');
                ItemType type = (ItemType)int.Parse(typeItemData[0]);

                List<int> knownItemsByType = new List<int>();

                if (typeItemData.Length > 1)
                {
                    string[] itemIds = typeItemData[1].Split(',');
                    for (int i = 0; i < itemIds.Length; i++)
                    {
                        int itemId = int.Parse(itemIds[i]);
                        items[type][itemId].isNewItem = false;
                        knownItemsByType.Add(itemId);
                    }
                }
                _knownItems.Add(type, knownItemsByType);
            }
        }
    }

    void InitItemLibrarySubLists()
    {
        _itemsPerRariy = new Dictionary<ItemType, Dictionary<ItemRarety, List<ItemModel>>>();

        // creating 3 sublists
        CreateSubLists(_itemsPerRariy, ItemType.FOOD);
        CreateSubLists(_itemsPerRariy, ItemType.FURNITURE);
        CreateSubLists(_itemsPerRariy, ItemType.DECORATION);

        //populating each bin based on the rarity
        PopulateItemBucketsByRarety(ItemType.FOOD, ItemType.FOOD);
        PopulateItemBucketsByRarety(ItemType.FURNITURE, ItemType.FURNITURE);
        PopulateItemBucketsByRarety(ItemType.DECORATION_DOOR, ItemType.DECORATION);
        PopulateItemBucketsByRarety(ItemType.DECORATION_FLOOR, ItemType.DECORATION);
        PopulateItemBucketsByRarety(ItemType.DECORATION_WALL, ItemType.DECORATION);
        PopulateItemBucketsByRarety(ItemType.DECORATION_WINDOW, ItemType.DECORATION);
    }

    void CreateSubLists(Dictionary<ItemType, Dictionary<ItemRarety, List<ItemModel>>> itemList, ItemType ItemType)
    {
        itemList.Add(ItemType, new Dictionary<ItemRarety, List<ItemModel>>());
        itemList[ItemType].Add(ItemRarety.COMMON, new List<ItemModel>());
        itemList[ItemType].Add(ItemRarety.UNCOMMON, new List<ItemModel>());
        itemList[ItemType].Add(ItemRarety.RARE, new List<ItemModel>());
        itemList[ItemType].Add(ItemRarety.UTLRA_RARE, new List<ItemModel>());
        itemList[ItemType].Add(ItemRarety.LOCKED, new List<ItemModel>());
    }

    /// <summary>
    /// Adds each model of itemType to its rarity bucket in groupType, putting models with
    /// activeSeasonalItem set in seasonalMultiplier times. With a multiplier of 3, a bucket of two
    /// ordinary items and one seasonal item holds 5 entries and draws the seasonal one 3 times in
    /// 5.
    /// </summary>
    void PopulateItemBucketsByRarety(ItemType itemType, ItemType groupType)
    {
        int itemCount = items[itemType].Count;
        int seasonalMultiplier = SeasonalEventManager.Instance.GetDailyRewardMultiplier();
        for (int itemLoop = 0; itemLoop < itemCount; itemLoop++) // looping through all the item in each type
        {
            ItemModel itemPopulated = items[itemType][itemLoop];
            int weightedMultiplier = itemPopulated.activeSeasonalItem ? seasonalMultiplier : 1;
            for (int i = 0; i < weightedMultiplier; i++) // add in the multiple weights, contributing the the deduced probability
            {
                _itemsPerRariy[groupType][itemPopulated.rarety].Add(itemPopulated);
            }
        }
    }

    /// <summary>
    /// Returns the live bucket list.
    /// </summary>
    public List<ItemModel> GetItemListByRarety(ItemType itemType, ItemRarety itemRarety)
    {
        return _itemsPerRariy[itemType][itemRarety];
    }

    public ItemModel GetRandomPrizeItemWithRarity(ItemRarety rarity)
    {
        // Integer Random.Range excludes its upper bound, so this is 0 or 1: an even split between
        // the decoration and furniture groups.
        int typeIndex = UnityEngine.Random.Range(0, 2) == 0 ? (int)ItemType.DECORATION : (int)ItemType.FURNITURE;
        ItemType itemType = (ItemType)typeIndex;
        return _itemsPerRariy[itemType][rarity].RandomValue();
    }

    /// <summary>
    /// For each owned limited item, List.Remove drops one matching pool entry, so a unique item
    /// entered 5 times keeps 4. A type whose pool empties loses its key.
    /// </summary>
    public void SetupAvailableItems(Dictionary<ItemType, List<ItemModel>> currentItems)
    {
        foreach (var type in currentItems.Keys)
        {
            foreach (var itemModel in currentItems[type])
            {
                if (itemModel.limited && availableInItemEggs.ContainsKey(type))
                {
                    availableInItemEggs[type].Remove(itemModel.itemID);
                    if (availableInItemEggs[type].Count == 0)
                    {
                        availableInItemEggs.Remove(type);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uniform over pool entries, so an item's chance is its entry count over the pool size.
    /// </summary>
    public int ChooseRandomItemID(ItemType type)
    {
        return availableInItemEggs[type][UnityEngine.Random.Range(0, availableInItemEggs[type].Count)];
    }

    /// <summary>
    /// Furniture half the time, otherwise one of four decoration types equally, so each decoration
    /// type comes up one time in eight.
    /// </summary>
    public ItemType ChooseRandomItemType()
    {
        List<ItemType> itemTypes = new List<ItemType>();
        itemTypes.Add(ItemType.DECORATION);
        itemTypes.Add(ItemType.FURNITURE);

        ItemType actualType = itemTypes[UnityEngine.Random.Range(0, itemTypes.Count)];
        if (actualType == ItemType.DECORATION)
        {
            itemTypes.Clear();
            itemTypes.Add(ItemType.DECORATION_DOOR);
            itemTypes.Add(ItemType.DECORATION_FLOOR);
            itemTypes.Add(ItemType.DECORATION_WALL);
            itemTypes.Add(ItemType.DECORATION_WINDOW);

            actualType = itemTypes[UnityEngine.Random.Range(0, itemTypes.Count)];
        }


        return actualType;
    }

    /// <summary>
    /// Counts types with known entries, not items.
    /// </summary>
    public int knownItemsAmount()
    {
        return _knownItems.Count;
    }

    /// <summary>
    /// Moshlings and already-known items are ignored; otherwise the model is flagged not new, its
    /// ID appended and the whole store rewritten.
    /// </summary>
    public void AddItemToKnownItemsList(ItemModel itemModel)
    {
        if (itemModel.type != ItemType.MOSHLING && itemModel.isNewItem)
        {
            ItemType itemType = itemModel.type;
            int itemId = itemModel.itemID;
            Debug.Log("[ItemInventory] AddItemToKnownItemsList : " + itemType + " - " + itemId);
            items[itemType][itemId].isNewItem = false;

            if (!_knownItems.ContainsKey(itemType))
            {
                _knownItems.Add(itemType, new List<int>());
            }
            _knownItems[itemType].Add(itemId);

            SerializeKnownItems();
        }
    }

    /// <summary>
    /// Same format as the inventory save, with the last comma and '#' trimmed.
    /// </summary>
    void SerializeKnownItems()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var itemTypeKey in _knownItems.Keys)
        {
            sb.Append((int)itemTypeKey);
            sb.Append("-");
            foreach (int itemId in _knownItems[itemTypeKey])
            {
                sb.Append(itemId);
                sb.Append(",");
            }
            if (sb.Length > 0)
                sb.Length--;
            sb.Append("#");
        }
        if (sb.Length > 0)
            sb.Length--;

        PersistanceSystem.PersistData(PersistanceKey.KNOWN_ITEM, sb.ToString());
    }


    /// <summary>
    /// Matching is case-sensitive; null or unrecognised strings give COMMON.
    /// </summary>
    public static ItemRarety StringToItemRarety(string value)
    {
        switch (value)
        {
            case "common":
                return ItemRarety.COMMON;
            case "unCommon":
                return ItemRarety.UNCOMMON;
            case "rare":
                return ItemRarety.RARE;
            case "ultraRare":
                return ItemRarety.UTLRA_RARE;
            case "locked":
                return ItemRarety.LOCKED;
            default:
                return ItemRarety.COMMON;
        }
    }

    /// <summary>
    /// Unrecognised strings give ROX; "home" maps to the colour upgrade type.
    /// </summary>
    public static ItemType StringToItemType(string value)
    {
        switch (value)
        {
            case "monstars":
                return ItemType.MONSTARS;
            case "rox":
                return ItemType.ROX;
            case "food":
                return ItemType.FOOD;
            case "furniture":
                return ItemType.FURNITURE;
            case "spoon":
                return ItemType.SPOON;
            case "decorations":
                return ItemType.DECORATION;
            case "potion":
                return ItemType.POTION;
            case "door":
                return ItemType.DECORATION_DOOR;
            case "floor":
                return ItemType.DECORATION_FLOOR;
            case "wall":
                return ItemType.DECORATION_WALL;
            case "window":
                return ItemType.DECORATION_WINDOW;
            case "home":
                return ItemType.HOME_UPGRADE_COLOUR;
            case "treasurechests":
                return ItemType.TREASURE_CHEST;
            default:
                return ItemType.ROX;
        }
    }

    /// <summary>
    /// Searches by itemID instead of using it as a list position.
    /// </summary>
    public ItemModel GetHouseModelFromId(int houseId)
    {
        List<ItemModel> houseItems = items[ItemType.HOME_UPGRADE_COLOUR];
        for (int i = 0; i < houseItems.Count; i++)
        {
            if (houseItems[i].itemID == houseId)
            {
                return houseItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Matches the number after the last underscore of each golden statue's sprite; a sprite ending
    /// "_12" matches 12, and null is returned when none matches.
    /// </summary>
    public ItemModel GetCustomMoshlingGoldenStatue(int customMoshlingTypeNumber)
    {
        List<ItemModel> allGoldenStatues = GetAllGoldenStatues();
        int startIndex;
        int customMoslingTypeNumber;
        for (int i = 0; i < allGoldenStatues.Count; i++)
        {
            string itemSprite = allGoldenStatues[i].sprite;
            startIndex = itemSprite.LastIndexOf("_");
            customMoslingTypeNumber = int.Parse(itemSprite.Substring(startIndex + 1));
            if (customMoshlingTypeNumber == customMoslingTypeNumber)
            {
                return allGoldenStatues[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Collects furniture items whose name is exactly "Golden Statue".
    /// </summary>
    private List<ItemModel> GetAllGoldenStatues()
    {
        List<ItemModel> allItems = items[ItemType.FURNITURE];
        List<ItemModel> allGoldenStatues = new List<ItemModel>();
        for (int i = 0; i < allItems.Count; i++)
        {
            if (allItems[i].name == "Golden Statue")
            {
                allGoldenStatues.Add(allItems[i]);
            }
        }

        return allGoldenStatues;
    }
}
