/*
 * Holds the table of redeemable codes read from the codes config and applies a code's prize to the
 * game model. The constructor fills the table from the food, furniture and moshlings arrays and
 * loads two persisted redemption counters. RedeemCode looks up a code, fills a RedemptionResult,
 * and grants inventory items or rox directly. Moshling prizes are only reported in the result.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;


public class RedeemableEggModel
{
    private GameModel _gameModel;


    /// <summary>
    /// The key is the exact code string, and each entry holds the prize type and content ID.
    /// </summary>
    private Dictionary<string, RedeemablePrize> _redeemablePrizes = new Dictionary<string, RedeemablePrize>();

    private int _regularMoshlingsRedeemed;
    private int _uniqueMoshlingsRedeemed;

    /// <summary>
    /// Every set writes the new value to persistence, so an increment through the property is saved
    /// at once.
    /// </summary>
    public int RedeemedRegularMoshlings
    {
        get
        {
            return _regularMoshlingsRedeemed;
        }
        set
        {
            _regularMoshlingsRedeemed = value;
            PersistanceSystem.PersistData(PersistanceKey.REGULAR_MOSHLINGS_REDEEMED, _regularMoshlingsRedeemed.ToString());
         }
    }

    public int RedeemedUniqueMoshlings
    {
        get
        {
            return _uniqueMoshlingsRedeemed;
        }
        set
        {
            _uniqueMoshlingsRedeemed = value;
            PersistanceSystem.PersistData(PersistanceKey.UNIQUE_MOSHLINGS_REDEEMED, _uniqueMoshlingsRedeemed.ToString());
        }
    }

    public RedeemableEggModel(GameModel gameModel)
    {
        _gameModel = gameModel;

        JSONNode json = JSON.Parse(VersionManager.GetConfig(VersionID.codes));

        ParseCodes(ItemType.FOOD, json["food"].AsArray);
        ParseCodes(ItemType.FURNITURE, json["furniture"].AsArray);
        ParseCodes(ItemType.MOSHLING, json["moshlings"].AsArray);

        // Both persisted values must be integer strings, because int.Parse throws on anything
        // else.
        _regularMoshlingsRedeemed = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.REGULAR_MOSHLINGS_REDEEMED));
        _uniqueMoshlingsRedeemed =  int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.UNIQUE_MOSHLINGS_REDEEMED));
    }


    public RedemptionResult RedeemCode(string code)
    {
        RedemptionResult result = new RedemptionResult();

        // An unknown code returns a result with no item and the status left at its default.
        if (_redeemablePrizes.ContainsKey(code))
        {
            result.status = RedemptionStatus.SUCCESS;
            int contentID = _redeemablePrizes[code].contentID;

            result.AddItem(_redeemablePrizes[code].prizeType, contentID, 1);

            // MOSHLING grants nothing here; the result carries it to the caller. For ROX,
            // contentID is the amount added, so an ID of 50 adds 50 rox.
            switch(_redeemablePrizes[code].prizeType)
            {
                case ItemType.MOSHLING:
                    break;
                case ItemType.FURNITURE:
                    _gameModel.InventoryModel.AddItem(ItemType.FURNITURE, contentID);
                    break;
                case ItemType.FOOD:
                    _gameModel.InventoryModel.AddItem(ItemType.FOOD, contentID);
                    break;
                case ItemType.ROX:
                    _gameModel.CurrencyModelRox.AddCurrency(contentID);
                    break;
                case ItemType.DECORATION_WALL:
                case ItemType.DECORATION_FLOOR:
                case ItemType.DECORATION_DOOR:
                case ItemType.DECORATION_WINDOW:
                    _gameModel.InventoryModel.AddItem(_redeemablePrizes[code].prizeType, contentID);
                    break;
            }
        }

        return result;
    }


    private void ParseCodes(ItemType itemType, JSONArray codes)
    {
        for (int i = 0; i < codes.Count; i++)
        {
            // A code listed twice, even under different categories, makes Dictionary.Add throw and
            // stops construction.
            _redeemablePrizes.Add(codes[i]["code"].Value, new RedeemablePrize(itemType, codes[i]["id"].AsInt));
        }
    }
}

public class RedeemablePrize
{
    public readonly ItemType prizeType;
    public readonly int contentID;

    public RedeemablePrize(ItemType prizeType, int contentID)
	{
        this.prizeType = prizeType;
        this.contentID = contentID;
	}
}
