using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The player's eggs: the daily moshling egg won in an egg game (it waits on the sanctuary's pedestal until it can hatch),
/// the eggs offered by the egg game being played, and the super moshling eggs found by completing sets.
/// The daily egg is saved in EGG_INVENTORY (EggModel.SerializeSaveData, empty when there is none),
/// the super moshling eggs in SUPER_MOSHLING_EGGS ("id#cleaned#hatched,...").
/// </summary>
public class EggInventory
{
    public const string MOSHLING_EGG_SPRITE_PATH = "Eggs/MoshlingEgg";
    public const int EGG_COLOURS = 3;

    private const char EGG_DATA_SEPARATOR = '#';
    private const char EGG_SEPARATOR = ',';

    private MoshlingLibrary _moshlingLibrary;
    private List<SuperMoshlingEggModel> _superMoshlingEggs = new List<SuperMoshlingEggModel>();

    public EggModel dailyEgg { get; private set; }
    public EggModel potentialMoshlingEgg { get; private set; }
    public List<EggModel> temporaryMoshlingEggs { get; private set; }
    public SuperMoshlingEggModel selectedSuperMoshlingEgg { get; private set; }

    public bool HasDailyEgg
    {
        get { return dailyEgg != null; }
    }

    public EggInventory(MoshlingLibrary moshlingLibrary, string serializedEggs, string serializedSuperMoshlingEggs)
    {
        _moshlingLibrary = moshlingLibrary;
        temporaryMoshlingEggs = new List<EggModel>();

        dailyEgg = DeserializeEgg(serializedEggs);
        DeserializeSuperMoshlingEggs(serializedSuperMoshlingEggs);
    }

    #region Daily egg

    /// <summary>
    /// Offers new eggs for an egg game; the first one is the egg shown until the player picks one.
    /// </summary>
    public void GenerateMoshlingEggs(int amount, bool differentColours)
    {
        temporaryMoshlingEggs.Clear();
        List<int> colours = new List<int>();
        for (int i = 0; i < EGG_COLOURS; i++)
        {
            colours.Add(i);
        }

        for (int i = 0; i < amount; i++)
        {
            int colourIndex = colours[UnityEngine.Random.Range(0, colours.Count)];
            if (differentColours && colours.Count > 1)
            {
                colours.Remove(colourIndex);
            }
            temporaryMoshlingEggs.Add(new EggModel(DateTime.MinValue, MOSHLING_EGG_SPRITE_PATH, colourIndex, ItemType.MOSHLING));
        }

        potentialMoshlingEgg = temporaryMoshlingEggs.Count > 0 ? temporaryMoshlingEggs[0] : null;
    }

    public void ChooseTemporaryMoshlingEgg(int eggIndex)
    {
        potentialMoshlingEgg = temporaryMoshlingEggs[eggIndex];
    }

    /// <summary>
    /// The egg won in the egg game becomes the daily egg; it can hatch from the next day on.
    /// </summary>
    public void AwardEgg()
    {
        Debug.Log("[EggInventory] AwardEgg");
        if (potentialMoshlingEgg == null)
        {
            GenerateMoshlingEggs(1, true);
        }

        DateTime hatchDate = DateTimeController.ServerTime.Date.AddDays(1);
        dailyEgg = new EggModel(hatchDate, potentialMoshlingEgg.eggSpritePath, potentialMoshlingEgg.eggColorIndex, potentialMoshlingEgg.itemType);
        potentialMoshlingEgg = null;
        temporaryMoshlingEggs.Clear();

        SaveEggs();
    }

    public bool DailyEggIsReadyToHatch()
    {
        return dailyEgg != null && DateTimeController.ServerTime >= dailyEgg.hatchDate;
    }

    public void ConsumeEgg()
    {
        Debug.Log("[EggInventory] ConsumeEgg");
        dailyEgg = null;
        SaveEggs();
    }

    private void SaveEggs()
    {
        PersistanceSystem.PersistData(PersistanceKey.EGG_INVENTORY, dailyEgg != null ? dailyEgg.SerializeSaveData() : "");
    }

    private EggModel DeserializeEgg(string serializedEgg)
    {
        if (string.IsNullOrEmpty(serializedEgg))
        {
            return null;
        }

        // "0#hatchDate#contentID#eggSpritePath#eggColorIndex#itemType"
        string[] eggData = serializedEgg.Split(EGG_DATA_SEPARATOR);
        return new EggModel(DateTime.Parse(eggData[1]), eggData[3], int.Parse(eggData[4]), (ItemType)int.Parse(eggData[5]));
    }

    #endregion

    #region Super moshling eggs

    public SuperMoshlingEggModel GetSuperMoshlingEgg(int moshlingID)
    {
        for (int i = 0; i < _superMoshlingEggs.Count; i++)
        {
            if (_superMoshlingEggs[i].contentID == moshlingID)
            {
                return _superMoshlingEggs[i];
            }
        }
        return null;
    }

    public void SelectSuperMoshlingEggByID(int moshlingID)
    {
        selectedSuperMoshlingEgg = GetSuperMoshlingEgg(moshlingID);
    }

    public MoshlingInfo GetSuperMoshlingInSelectedEgg()
    {
        return _moshlingLibrary.GetMoshlingInfo(selectedSuperMoshlingEgg.contentID);
    }

    /// <summary>
    /// A completed set gives its super moshling's egg, still dirty and unhatched.
    /// </summary>
    public void UnlockSuperMoshlingEgg(int moshlingID)
    {
        if (GetSuperMoshlingEgg(moshlingID) == null)
        {
            Debug.Log("[EggInventory] UnlockSuperMoshlingEgg " + moshlingID);
            _superMoshlingEggs.Add(new SuperMoshlingEggModel(moshlingID, false, false));
            SaveSuperMoshlingEggs();
        }
    }

    /// <summary>
    /// A super moshling given directly (cheats, QR codes): its egg is marked as cleaned and hatched.
    /// </summary>
    public void ForceAwardSuperMoshling(int moshlingID)
    {
        SuperMoshlingEggModel egg = GetSuperMoshlingEgg(moshlingID);
        if (egg == null)
        {
            egg = new SuperMoshlingEggModel(moshlingID, true, true);
            _superMoshlingEggs.Add(egg);
        }
        else
        {
            egg.CleanEgg();
            egg.HatchEgg();
        }
        SaveSuperMoshlingEggs();
    }

    public void SaveSuperMoshlingEggs()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < _superMoshlingEggs.Count; i++)
        {
            if (i > 0)
            {
                sb.Append(EGG_SEPARATOR);
            }
            sb.Append(_superMoshlingEggs[i].Serialize());
        }
        PersistanceSystem.PersistData(PersistanceKey.SUPER_MOSHLING_EGGS, sb.ToString());
    }

    private void DeserializeSuperMoshlingEggs(string serializedSuperMoshlingEggs)
    {
        if (string.IsNullOrEmpty(serializedSuperMoshlingEggs))
        {
            return;
        }

        string[] eggs = serializedSuperMoshlingEggs.Split(EGG_SEPARATOR);
        for (int i = 0; i < eggs.Length; i++)
        {
            string[] eggData = eggs[i].Split(EGG_DATA_SEPARATOR);
            _superMoshlingEggs.Add(new SuperMoshlingEggModel(int.Parse(eggData[0]), bool.Parse(eggData[1]), bool.Parse(eggData[2])));
        }
    }

    #endregion
}
