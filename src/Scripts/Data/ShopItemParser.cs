/*
 * Builds a ShopItemList from the JSON config of a version ID: each entry in shopItems becomes a
 * ShopItemData, and the tab's colour, sprite, sort, order and external flag come from the root.
 * When a GameModel is given, each non-spoon item also takes its season and unlock level from the
 * model, any item already paid for drops to zero cost, and an item is left out unless its
 * dependency and quantity checks pass. Without a model every entry is listed at its config cost. A
 * separate static helper reads food costs from a cached parse of the food config.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ShopItemParser
{
    public static ShopItemList Parse(VersionID id, GameModel gameModel = null)
    {
        var versionJson = VersionManager.GetConfig(id);
        JSONNode root = JSON.Parse(versionJson);
        JSONArray itemsJson = root["shopItems"].AsArray;

        ShopItemData shopItemData;
        var shopItems = new List<ShopItemData>();
        var shopItemList = new ShopItemList();

        for (int i = 0; i < itemsJson.Count; i++)
        {
            var itemInfo = itemsJson[i];
            shopItemData = new ShopItemData();
            shopItemData.id = itemInfo["id"].AsInt;
            shopItemData.name_EditorOnly = itemInfo["name_EditorOnly"].Value;
            shopItemData.itemType = (ItemType)itemInfo["itemType"].AsInt;
            shopItemData.buyOnceOnly = itemInfo["buy-only-once"].AsBool;
            shopItemData.payOnceOnly = itemInfo["pay-only-once"].AsBool;
            // Stays -1 unless a max-purchased dependency sets a limit.
            shopItemData.maxAmount = -1;

            JSONNode dependency = itemInfo["dependency"];
            if (dependency != null && dependency["type"].Value == "max-purchased")
            {
                shopItemData.maxAmount = dependency["amount"].AsInt;
            }

            // Spoon items skip the inventory and item-library lookups.
            if (gameModel != null & shopItemData.itemType != ItemType.SPOON)
            {
                shopItemData.inSeason = gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id).activeSeasonalItem;
            }

            if (gameModel != null & shopItemData.itemType != ItemType.SPOON)
            {
                shopItemData.monstarUnlockLevel = gameModel.ItemLibrary.items[shopItemData.itemType][shopItemData.id].monstarUnlockLevel;
            }

            shopItemData.cost = itemInfo["cost"].AsInt;

            int increase = itemInfo["increase"].AsInt;

            // A positive increase marks the cost as variable, keeping the config cost as baseCost.
            if (increase > 0)
            {
                shopItemData.baseCost = shopItemData.cost;
                shopItemData.variableCost = true;
                shopItemData.costIncreaseAmount = increase;
            }

            // Runs after baseCost is set, so a paid-for variable item keeps it: cost 50 with
            // increase 10 gives baseCost 50, then cost 0 if owned.
            if (ItemHasBeenPaidFor(shopItemData, gameModel))
            {
                shopItemData.cost = 0;
            }

            if (IsAvailableToBuy(itemInfo["dependency"], shopItemData, gameModel))
            {
                shopItems.Add(shopItemData);
            }
        }

        shopItemList.shopItems = shopItems.ToArray();
        shopItemList.externalShop = root["external"].AsBool;

        var color = root["colourTheme"].AsObject;
        shopItemList.colorTheme = new UnityEngine.Color( color["r"].AsFloat, color["g"].AsFloat, color["b"].AsFloat, color["a"].AsFloat );

        shopItemList.shopTabSpriteName = root["sprite"].Value;
        shopItemList.sortType = (ShopSortType)root["sort"].AsInt;
        shopItemList.order = root["order"].AsInt;

        return shopItemList;
    }

    /// <summary>
    /// Both checks pass when gameModel is null.
    /// </summary>
    private static bool IsAvailableToBuy(JSONNode dependencyNode, ShopItemData shopItemData, GameModel gameModel)
    {
        return MeetsDependencyRequirements(dependencyNode, shopItemData, gameModel)
            && MeetsQuantityLimitations(shopItemData, gameModel);
    }

    /// <summary>
    /// Unknown or absent dependency types leave the result true. For max-purchased, an amount of 3
    /// shows the item while 2 are owned and hides it at 3.
    /// </summary>
    private static bool MeetsDependencyRequirements(JSONNode dependencyNode, ShopItemData shopItemData, GameModel gameModel)
    {
        bool meetsDependencyRequirements = true;

        if (dependencyNode != null && gameModel != null)
        {
            string dependencyType = dependencyNode["type"].Value;

            switch (dependencyType)
            {
                case "set-completed":
                    string moshlingSetID = dependencyNode["id"].Value;
                    meetsDependencyRequirements = gameModel.MoshlingLibrary.MoshlingSets[moshlingSetID].completedNoSuper;
                    break;

                case "adopted-moshling-type":
                    CustomMoshlingInfo adoptedMoshling = gameModel.MoshlingLibrary.GetAdoptedMoshling().moshlingInfo as CustomMoshlingInfo;
                    // Passes only when the config id equals the adopted moshling's customType.
                    meetsDependencyRequirements = (dependencyNode["id"].AsInt == adoptedMoshling.customType);
                    break;

                case "max-purchased":
                    meetsDependencyRequirements = shopItemData.maxAmount > NumberOwned(shopItemData, gameModel);
                    break;
            }
        }

        return meetsDependencyRequirements;
    }

    /// <summary>
    /// A buy-once item is hidden once it is in the inventory or already placed in the treehouse.
    /// </summary>
    private static bool MeetsQuantityLimitations(ShopItemData shopItemData, GameModel gameModel)
    {
        bool meetsQuantityRestrictions = true;

        if (shopItemData.buyOnceOnly && gameModel != null)
        {
            ItemModel itemModel = gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
            bool hasItem = gameModel.InventoryModel.HasItem(itemModel);
            bool alreadyPlaced = gameModel.TreehouseModel.ContainsItem(itemModel);
            meetsQuantityRestrictions = !hasItem && !alreadyPlaced;
        }

        return meetsQuantityRestrictions;
    }

    /// <summary>
    /// Only pay-once items count; owning one means the shop lists it for free.
    /// </summary>
    private static bool ItemHasBeenPaidFor(ShopItemData shopItemData, GameModel gameModel)
    {
        bool hasBeenPaidFor = false;

        if (shopItemData.payOnceOnly && gameModel != null)
        {
            ItemModel itemModel = gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
            hasBeenPaidFor = gameModel.InventoryModel.HasItem(itemModel);
        }

        return hasBeenPaidFor;
    }

    /// <summary>
    /// Needs a non-null gameModel; the parser only calls it from inside a null check.
    /// </summary>
    public static int NumberOwned(ShopItemData shopItemData, GameModel gameModel)
    {
        ItemModel itemModel = gameModel.InventoryModel.GetItemModel(shopItemData.itemType, shopItemData.id);
        return gameModel.InventoryModel.ItemQuantity(itemModel);
    }

    /// <summary>
    /// Parsed once on first use and kept for the rest of the run.
    /// </summary>
    private static JSONNode foodJson;
    public static int GetCostForFoodItemID( int id )
    {
        if( foodJson == null )
        {
            var versionJson = VersionManager.GetConfig( VersionID.food );
            foodJson = JSON.Parse( versionJson );
        }

        // id is used as a position in the shopItems array, not matched against an entry's id
        // field.
        return foodJson["shopItems"].AsArray[id]["cost"].AsInt;
    }
}
