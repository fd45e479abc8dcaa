/*
 * Holds the strings decoded from another player's "visiting" sub-folder, one property per saved
 * key, plus the floor count. IsReceivedDataValid decides whether the set is complete enough to use
 * and cache. Moshling totals and monster points are not stored here. They are read through a
 * preview result that must be attached with SetVisitingPreviewData before TotalMoshlings or
 * MonstarModel is read. The static helpers pick moshling models out of a visiting player's
 * MoshlingLibrary.
 */
using UnityEngine;

public class VisitingDataCloudResult
{
    private VisitingPreviewDataCloudResult _visitingPreviewData;

    public string CustomMoshlingCode { get; private set; }

    public string MoshlingData { get; private set; }
    public string FavoriteMoshling { get; private set; }
    public string SuperMoshlingEggs { get; private set; }
    public string AdoptedMoshlingsRedemptions { get; private set; }
    public string CustomMoshlings { get; private set; }
    public string TreehouseModel { get; private set; }
    public string TreehouseMoshlings { get; private set; }
    public string EquippedHomeColour { get; private set; }
    public int TotalFloors { get; private set; }
 
    public VisitingDataCloudResult(
        string customMoshlingCode,
        string moshlingData,
        string favoriteMoshling,
        string superMoshlingEggs,
        string adoptedMoshlingsRedemptions,
        string customMoshlings,
        string treehouseModel,
        string treehouseMoshlings,
        string equippedHomeColour,
        int totalFloors)
    {
        CustomMoshlingCode = customMoshlingCode;

        MoshlingData = moshlingData;
        FavoriteMoshling = favoriteMoshling;
        SuperMoshlingEggs = superMoshlingEggs;
        AdoptedMoshlingsRedemptions = adoptedMoshlingsRedemptions;
        CustomMoshlings = customMoshlings;
        TreehouseModel = treehouseModel;
        TreehouseMoshlings = treehouseMoshlings;
        EquippedHomeColour = equippedHomeColour;
        TotalFloors = totalFloors;
    }

    public bool IsReceivedDataValid()
    {
        // Every string except SuperMoshlingEggs must be non-empty, and TotalFloors must not be -1,
        // the value ParseDataToInt gives for a missing count.
        if (string.IsNullOrEmpty(CustomMoshlingCode))
        {
            return false;
        }
        if (string.IsNullOrEmpty(MoshlingData))
        {
            return false;
        }
        if (string.IsNullOrEmpty(FavoriteMoshling))
        {
            return false;
        }
        if (string.IsNullOrEmpty(AdoptedMoshlingsRedemptions))
        {
            return false;
        }
        if (string.IsNullOrEmpty(CustomMoshlings))
        {
            return false;
        }
        if (string.IsNullOrEmpty(TreehouseModel))
        {
            return false;
        }
        if (string.IsNullOrEmpty(TreehouseMoshlings))
        {
            return false;
        }
        if (string.IsNullOrEmpty(EquippedHomeColour))
        {
            return false;
        }
        if (TotalFloors==-1)
        {
            return false;
        }

        return true;
    }

    public void SetVisitingPreviewData(VisitingPreviewDataCloudResult visitingPreviewDataCloudResult)
    {
        _visitingPreviewData = visitingPreviewDataCloudResult;
    }

    public int TotalMoshlings
    {
        // Throws NullReferenceException if SetVisitingPreviewData has not been given a result.
        get { return _visitingPreviewData.TotalMoshlings; }
    }

    public MonstarModel MonstarModel
    {
        get { return _visitingPreviewData.MonstarModel; }
    }

    public static MoshlingModel GetVisitingHouseFavoriteMoshling(MoshlingLibrary visitingMoshlingLibrary, string favoriteMoshling, string customMoshlingCode)
    {
        MoshlingModel moshlingModel;
        // The value "10000" selects the custom moshling found by customMoshlingCode; any other
        // value must parse as an int moshling id, or int.Parse throws.
        if (favoriteMoshling != 10000.ToString())
        {
            moshlingModel = visitingMoshlingLibrary.GetMoshlingModel(int.Parse(favoriteMoshling));
        }
        else
        {
            moshlingModel = visitingMoshlingLibrary.GetCustomMoshling(customMoshlingCode);
        }
        return moshlingModel;
    }
    public static MoshlingModel GetVisitingAdoptedMoshling(MoshlingLibrary visitingMoshlingLibrary, string customMoshlingCode)
    {
        var customMoshlings = visitingMoshlingLibrary.GetCustomMoshlings();
        // Returns the first custom moshling whose code matches, or null when none does.
        for (int i = 0; i < customMoshlings.Count; i++)
        {
          
            if(customMoshlings[i].moshlingInfo.code == customMoshlingCode)
            {
                return customMoshlings[i];
            }
        }
        return null;
    }

}
