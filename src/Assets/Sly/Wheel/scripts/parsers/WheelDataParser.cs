/*
 * Reads the daily-reward wheel configuration into a WheelData. The text comes from the seasonal
 * "twistmas" asset while that season is active, and otherwise from the regular "dailyrewards"
 * config. Each day's reward array is turned into stacked percentage ranges. Each first-level entry
 * holds a breakdown list of prize ranges, and each range has a normal and a subscriber prize.
 * Whether the subscriber ("suscribers") percentages are read depends on the player's monstar level
 * against the configured unlock level.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class WheelDataParser
{
    public static WheelData Parse(GameModel gameModel)
    {
        JSONNode node;
        // The seasonal file replaces the regular config only when the active season's name is
        // exactly "twistmas".
        if (SeasonalEventManager.Instance.IsSeasonActive && SeasonalEventManager.Instance.GetEventName() == "twistmas")
        {
            node = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.LoadText(AssetBundleType.SCENES, "shared_twistmas", "dailyrewards-twistmas").ToString());
        }
        else
        {
            node = JSON.Parse(Singleton<AssetBundleLibrary>.Instance.GetConfigText("dailyrewards"));
        }

        var parsedWheelData = new WheelData();

        var wheelProperties = node["wheel"];

        parsedWheelData.maxConsecutiveDays = wheelProperties["maximum-consecutive-days"].AsInt;
        parsedWheelData.totalSegments = wheelProperties["total-segments"].AsInt;
        parsedWheelData.roxHighligthedValue = wheelProperties["rox-highligthed-value"].AsInt;
        parsedWheelData.itemHighligthedValue =
            StringToItemRarety(wheelProperties["item-highligthed-value"].Value);
        parsedWheelData.resetAfterMaxConsecutiveDays = wheelProperties["reset-after-max-consecutive-days"].AsBool;
        parsedWheelData.monstarUnlockLevel = wheelProperties["monstars-unlock-level"].AsInt; 
        // The tier flag is computed from the game model at parse time. A later level change is not
        // reflected until Parse runs again.
        parsedWheelData.isSecondTierOpen = IsSecondTierOpen(gameModel, parsedWheelData.monstarUnlockLevel);
        parsedWheelData.daysRewardsList = new List<List<WheelFirstPourcentageData>>();

        var daysRewardsNode = node["rewards"];
        // Reads one rewards entry per day up to maxConsecutiveDays. The "rewards" array needs at
        // least that many entries.
        for (int dayCount = 0; dayCount < parsedWheelData.maxConsecutiveDays; dayCount++)
        {
            // isSecondTierOpen is passed as the isPlayerSuscriber argument. It decides which
            // percentage keys are read for every day.
            parsedWheelData.daysRewardsList.Add(ParseDayData(daysRewardsNode[dayCount].AsArray, parsedWheelData.isSecondTierOpen));
        }

        return parsedWheelData;
    }

    private static bool IsSecondTierOpen(GameModel gameModel, int monstarUnlockLevel)
    {
        return (gameModel.MonstarModel.monstarsLevel >= monstarUnlockLevel);
    }

    /// <summary>
    /// Turns per-entry percentages into cumulative inclusive ranges on a 1 to 100 scale. For
    /// example, 50, 30 and 20 become 1–50, 51–80 and 81–100. The array must not be empty, because
    /// the final check reads index count − 1.
    /// </summary>
    private static List<WheelFirstPourcentageData> ParseDayData(JSONArray jsonDayPourcentages,
        bool isPlayerSuscriber)
    {
        var firstPourcentagesData = new List<WheelFirstPourcentageData>();

        var firstPourcentagesDataCount = jsonDayPourcentages.Count;

        for (int i = 0; i < firstPourcentagesDataCount; i++)
        {
            var firstPourcentageData = new WheelFirstPourcentageData();

            if (i == 0)
            {
                // The first range starts at 1 and ends at its own percentage.
                firstPourcentageData.minFirstPourcentage = 1;
                
                if (isPlayerSuscriber)
                { 
                    firstPourcentageData.maxFirstPourcentage = jsonDayPourcentages[i]["suscribersFirstPourcentage"].AsInt;
                }
                else
                {
                    firstPourcentageData.maxFirstPourcentage = jsonDayPourcentages[i]["firstPourcentage"].AsInt;
                }
            }
            else
            {
                // Each later range starts one past the previous maximum and extends by this
                // entry's percentage.
                firstPourcentageData.minFirstPourcentage = firstPourcentagesData[i - 1].maxFirstPourcentage + 1 ;
                
                if (isPlayerSuscriber)
                {
                    
                    firstPourcentageData.maxFirstPourcentage =
                        firstPourcentagesData[i - 1].maxFirstPourcentage +
                        jsonDayPourcentages[i]["suscribersFirstPourcentage"].AsInt;
                }
                else
                {
                    firstPourcentageData.maxFirstPourcentage = firstPourcentagesData[i - 1].maxFirstPourcentage + jsonDayPourcentages[i]["firstPourcentage"].AsInt;
                }
            }

            firstPourcentageData.breakdownList =
                ParseDayBreakdownData(jsonDayPourcentages[i]["breakdown"].AsArray, isPlayerSuscriber);

            firstPourcentagesData.Add(firstPourcentageData);
        }

        // A total other than 100 only logs a warning, and the list is still returned.
        if (firstPourcentagesData[firstPourcentagesDataCount - 1].maxFirstPourcentage != 100)
        {
            Debug.LogWarning("!! The sum of all the first pourcentages for the day is not equal to 100% !!");
        }

        return firstPourcentagesData;
    }

    /// <summary>
    /// Uses the same cumulative scheme as ParseDayData, applied to the prize breakdown inside one
    /// first-level entry. For example, 70 and 30 give 1–70 and 71–100.
    /// </summary>
    private static List<WheelBreakdownData> ParseDayBreakdownData(JSONArray jsonBreakdown,
        bool isPlayerSuscriber)
    {
        var breakdownPourcentageData = new List<WheelBreakdownData>();

        var jsonBreakdownCount = jsonBreakdown.Count;

        for (int i = 0; i < jsonBreakdownCount; i ++)
        {
            var pourcentageData = new WheelBreakdownData();


            //logic for pourcentage data values
            if (i == 0)
            {
                pourcentageData.minPourcentage = 1;
                
                if (isPlayerSuscriber)
                {
                    pourcentageData.maxPourcentage = jsonBreakdown[i]["suscribersPourcentage"].AsInt;
                }
                else
                {
                    pourcentageData.maxPourcentage = jsonBreakdown[i]["pourcentage"].AsInt;
                }
               
            }
            else
            {
                pourcentageData.minPourcentage = breakdownPourcentageData[i - 1].maxPourcentage + 1;
                
                if (isPlayerSuscriber)
                {
                    pourcentageData.maxPourcentage =
                        breakdownPourcentageData[i - 1].maxPourcentage +
                        jsonBreakdown[i]["suscribersPourcentage"].AsInt;
                }
                else
                {
                    pourcentageData.maxPourcentage = breakdownPourcentageData[i - 1].maxPourcentage +
                                                 jsonBreakdown[i]["pourcentage"].AsInt;
                }
            }


            pourcentageData.prize = ParsePrizeData(jsonBreakdown[i]["prize"]);

            // Both prizes are parsed for every range whatever the tier flag, so the caller chooses
            // which one to use.
            pourcentageData.suscriberPrize = ParsePrizeData(jsonBreakdown[i]["suscriberPrize"]);

            breakdownPourcentageData.Add(pourcentageData);
        }

        // An empty breakdown would index −1 here. A total other than 100 only warns.
        if (breakdownPourcentageData[jsonBreakdownCount - 1].maxPourcentage != 100)
        {
            Debug.LogWarning("!! The sum of all the breakdown pourcentages is not equal to 100% !!");
        }

        return breakdownPourcentageData;
    }

    private static WheelPrizeData ParsePrizeData(JSONNode prizeNode)
    {
        var prize = new WheelPrizeData();
        // Only rox prizes read an amount. Every other type reads a rarity, and the unused field is
        // left at its default.
        prize.itemType = StringToItemType(prizeNode["type"].Value);

        if (prize.itemType == ItemType.ROX)
        {
            prize.amount = prizeNode["amount"].AsInt;
        }
        else
        {
            prize.rarety = StringToItemRarety(prizeNode["rarety"].Value);
        }

        return prize;
    }

    /// <summary>
    /// Unrecognized or missing values fall back to COMMON.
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
    /// Note the plural key "decorations". Anything unrecognized becomes ROX, which then makes
    /// ParsePrizeData read an amount.
    /// </summary>
    public static ItemType StringToItemType(string value)
    {
        switch (value)
        {
            case "rox": 
                return ItemType.ROX;
            case "decorations":
                return ItemType.DECORATION;
            case "furniture":
                return ItemType.FURNITURE;
            case "food":
                return ItemType.FOOD;

            default:
                return ItemType.ROX;
        }
    }
}
