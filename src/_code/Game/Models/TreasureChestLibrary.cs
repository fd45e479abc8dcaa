/*
 * Builds, at construction, a prize list for every treasure chest item. Each chest's array is read
 * from the chests config by item name, and the result is keyed by item ID.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class TreasureChestLibrary
{
    private Dictionary<int, TreasureChestModel> _chestsPrizes;

    public TreasureChestLibrary(ItemLibrary itemLibrary)
    {
        Debug.Log("[TreasureChestLibrary]");
        var data = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("chests"));
        _chestsPrizes = new Dictionary<int, TreasureChestModel>();

        var chestModels = itemLibrary.items[ItemType.TREASURE_CHEST];

        for (int i = 0; i < chestModels.Count; i++)
        {
            _chestsPrizes.Add(chestModels[i].itemID, new TreasureChestModel(itemLibrary, data[chestModels[i].name].AsArray));
        }
    }

    public List<ItemModel> GetChestPrizeItems(int chestId)
    {
        // An ID that is not a treasure chest item throws KeyNotFoundException.
        return _chestsPrizes[chestId].ChestItems;
    }
}
