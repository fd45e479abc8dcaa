using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The prizes inside a treasure chest, read from its entry in the "chests" config:
/// [ { "type": "rox", "amount": 50 }, { "type": "monstars", "amount": 20 }, { "type": "furniture", "id": 3 } ... ].
/// </summary>
public class TreasureChestModel
{
    public List<ItemModel> ChestItems { get; private set; }

    public TreasureChestModel(ItemLibrary itemLibrary, JSONArray chestData)
    {
        ChestItems = new List<ItemModel>();

        for (int i = 0; i < chestData.Count; i++)
        {
            JSONNode prizeNode = chestData[i];
            ItemType type = ItemLibrary.StringToItemType(prizeNode["type"].Value);

            switch (type)
            {
                case ItemType.ROX:
                    ChestItems.Add(new RoxItemModel(prizeNode["amount"].AsInt));
                    break;
                case ItemType.MONSTARS:
                    ChestItems.Add(new MonstarsItemModel(prizeNode["amount"].AsInt));
                    break;
                case ItemType.SPOON:
                    ChestItems.Add(new SpoonItemModel(prizeNode["amount"].AsInt));
                    break;
                default:
                    ChestItems.Add(itemLibrary.items[type][prizeNode["id"].AsInt]);
                    break;
            }
        }
    }
}
