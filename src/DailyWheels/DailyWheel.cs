/*
 * Serializable data for a daily prize wheel. daysRewardsList nests, for each day, lists of
 * first-percentage bands. Each band splits into breakdown ranges, and each range carries a prize
 * and a suscriberPrize. WheelData also sets segment count, highlighted values, unlock level and
 * the rule for resetting streaks.
 */
using System.Collections.Generic;

[System.Serializable()]
public struct WheelPrizeData
{
    public ItemType itemType;
    public ItemRarety rarety;
    public int amount;
}

[System.Serializable()]
public struct WheelBreakdownData
{
    /// <summary>
    /// minPourcentage and maxPourcentage bound one breakdown range, which maps to prize or
    /// suscriberPrize.
    /// </summary>
    public int minPourcentage;
    public int maxPourcentage;
    public WheelPrizeData prize;
    public WheelPrizeData suscriberPrize;
}

[System.Serializable()]
public struct WheelFirstPourcentageData
{
    public int minFirstPourcentage;
    public int maxFirstPourcentage;
    public List<WheelBreakdownData> breakdownList;
}

[System.Serializable()]
public struct WheelData
{
    public int maxConsecutiveDays;
    public int totalSegments;
    public int roxHighligthedValue;
    public ItemRarety itemHighligthedValue;
    public bool resetAfterMaxConsecutiveDays;
    public int monstarUnlockLevel;
    public bool isSecondTierOpen;
    
    public List<List<WheelFirstPourcentageData>> daysRewardsList;
}

[System.Serializable()]
public struct WheelItemModel
{
    /// <summary>
    /// Pairs an ItemModel with the Isrox, IsSpoon and IsHighlighted flags and a RoxAmount.
    /// </summary>
    public ItemModel ItemModel;
    public bool Isrox;
    public bool IsSpoon;
    public bool IsHighlighted;
    public int RoxAmount;
}
