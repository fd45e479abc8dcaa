/*
 * Assigns care needs (dirty or hungry) to moshlings placed in treehouse rooms and persists them.
 * The constructor reads timing and target amounts from the "needs" config, then restores the saved
 * dirty and hungry moshlings onto their MoshlingModel objects. UpdateMoshlingNeeds may first make
 * the favourite moshling dirty. Then, once the need interval has passed, it counts the needs
 * already present, tops each one up to the target for the current room population by picking
 * random needless moshlings, and saves. The count fields and the needless pool are scratch state
 * filled by GetCurrentMoshlingsNeedsStatus and consumed by AssignNeedsToMoshlings, so those two
 * must run in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoshlingNeedsModel
{
    /// <summary>
    /// One config row: the largest moshling count it covers, plus how many of those moshlings
    /// should be dirty and how many hungry.
    /// </summary>
    private struct NeedAmounts
    {
        public int totalMoshlings;
        public int totalDirty;
        public int totalHungry;
    }

    /// <summary>
    /// Minimum gap between two general need updates, built from the config hours; for example,
    /// needUpdateHours 6 gives a six-hour TimeSpan.
    /// </summary>
    private TimeSpan NEED_REQUEST_WAIT_UPDATES;
    /// <summary>
    /// Minimum gap between two dirty requests for the favourite moshling, built the same way from
    /// favUpdateHours.
    /// </summary>
    private TimeSpan FAV_WAIT_UPDATES;


    private TreehouseModel _treehouseModel;
    private MoshlingLibrary _moshlingLibrary;
    private InventoryModel _inventoryModel;
    private List<NeedAmounts> _needsConfig;

    private int _totalMoshlingsInRooms;
    private int _totalMoshlingsAlreadyDirty;
    private int _totalMoshlingsAlreadyHungry;
    /// <summary>
    /// Pool of room moshlings that have no need, rebuilt on each update. A pick removes its entry,
    /// so one moshling gets at most one new need per update.
    /// </summary>
    private List<MoshlingModel> _moshlingsWithNoNeeds = new List<MoshlingModel>();

    public MoshlingNeedsModel(InventoryModel inventoryModel, TreehouseModel treehouseModel, MoshlingLibrary moshlingLibrary)
    {
        _treehouseModel = treehouseModel;
        _moshlingLibrary = moshlingLibrary;
        _inventoryModel = inventoryModel;
        ParseNeedsConfig();
        // Dirty moshlings are restored before hungry ones, so an ID saved in both lists ends up
        // hungry, with its food request.
        LoadSavedDirtysMoshlings();
        LoadSavedHungryMoshlings();
    }

    private void ParseNeedsConfig()
    {
        _needsConfig = new List<NeedAmounts>();
        NeedAmounts needAmounts;
        string configText = Singleton<AssetBundleLibrary>.Instance.GetConfigText("needs");
        FAV_WAIT_UPDATES = new TimeSpan(SimpleJSON.JSON.Parse(configText)["favUpdateHours"].AsInt, 0, 0);
        NEED_REQUEST_WAIT_UPDATES = new TimeSpan(SimpleJSON.JSON.Parse(configText)["needUpdateHours"].AsInt, 0, 0);
        // Rows keep their file order. GetNeedsConfigIndex scans them in that order, so they are
        // expected to rise by maxMoshlings.
        SimpleJSON.JSONArray needConfigArray = SimpleJSON.JSON.Parse(configText)["needConfig"].AsArray;

        for (int i = 0; i < needConfigArray.Count; i++)
        {
            needAmounts.totalMoshlings = needConfigArray[i]["maxMoshlings"].AsInt;
            needAmounts.totalDirty = needConfigArray[i]["dirty"].AsInt;
            needAmounts.totalHungry = needConfigArray[i]["hungry"].AsInt;
            _needsConfig.Add(needAmounts);
        }
    }

    private void LoadSavedDirtysMoshlings()
    {
        string serializedDirtys = PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLING_DIRTY);
        if (!string.IsNullOrEmpty(serializedDirtys))
        {
            // The saved value is a comma-separated list of moshling IDs, as written by
            // SerializeAndSave.
            string[] dirtyMoshlingIds = serializedDirtys.Split(',');
            for (int i = 0; i < dirtyMoshlingIds.Length; i++)
            {
                MoshlingModel moshlingModel = _moshlingLibrary.GetMoshlingModel(int.Parse(dirtyMoshlingIds[i]));
                SetMoshlingCleanNeed(moshlingModel);
            }

        }
    }

    private void LoadSavedHungryMoshlings()
    {
        string serializedFoodRequests = PersistanceSystem.GetValueFor(PersistanceKey.TREEHOUSE_MOSHLING_FOOD);
        // A stored value containing '#' is treated as empty, so no food requests are restored from
        // it.
        if(serializedFoodRequests.Contains("#"))
        {
            serializedFoodRequests = "";
        }

        if (!string.IsNullOrEmpty(serializedFoodRequests))
        {
            //This a string in the form <moshlingId>|<food Item Id>,<moshlingId>|<food Item Id>
            string[] foodRequestData = serializedFoodRequests.Split(',');
            foreach(string foodRequest in foodRequestData)
            {
                // Each entry splits at '|' into a moshling ID and a food item ID; for example,
                // "12|3" makes moshling 12 hungry for food item 3.
                string[] splittedFoodData = foodRequest.Split('|');
                int moshlingId = int.Parse(splittedFoodData[0]);
                int foodItemId = int.Parse(splittedFoodData[1]);
                MoshlingModel moshlingModel = _moshlingLibrary.GetMoshlingModel(moshlingId);
                ItemModel foodRequested = _inventoryModel.GetItemModel(ItemType.FOOD, foodItemId);
                SetMoshlingFoodNeed(moshlingModel, foodRequested);
            }

        }
    }

    private void SetMoshlingFoodNeed(MoshlingModel moshlingModel, ItemModel food)
    {
        moshlingModel.moshlingNeed = MoshlingNeed.HUNGRY;
        moshlingModel.foodRequested = food;
    }

    private void SetMoshlingCleanNeed(MoshlingModel moshlingModel)
    {
        moshlingModel.moshlingNeed = MoshlingNeed.DIRTY;
        // A dirty moshling carries no food request, so the field is cleared when the need
        // switches.
        moshlingModel.foodRequested = null;
    }

    #region New Update

    public void UpdateMoshlingNeeds()
    {
        Debug.LogWarning("[MoshlingNeedsModel] UpdateMoshlingNeeds");
        // The favourite's timer is independent and is checked on every call, even when the general
        // interval has not passed.
        UpdateFavoriteMoshlingNeed();
        if (IsTimeToUpdateNeeds())
        {
            
            Debug.LogWarning("[MoshlingNeedsModel] Time to Update Needs!");
            GetCurrentMoshlingsNeedsStatus();
            AssignNeedsToMoshlings();
            SerializeAndSave();
        }
    }

    private void UpdateFavoriteMoshlingNeed()
    {
        //See when was the last Fav Need Update
        MoshlingModel favoriteMoshling = _treehouseModel.FavouriteMoshling;
        if(favoriteMoshling != null)
        {
            string lastFavRequest = PersistanceSystem.GetValueFor(PersistanceKey.LAST_FAV_NEED_REQUEST);
            if (string.IsNullOrEmpty(lastFavRequest))
            {
                // On the first call the current time is stored and used, so the favourite first
                // becomes dirty only a full FAV_WAIT_UPDATES later.
                lastFavRequest = DateTime.Now.ToString();
                PersistanceSystem.PersistData(PersistanceKey.LAST_FAV_NEED_REQUEST, DateTime.Now.ToString());
            }

            // The timestamp is written with DateTime.ToString and read back with DateTime.Parse,
            // both using the current culture.
            DateTime dateTimeLastFavRequest = DateTime.Parse(lastFavRequest);

            if (DateTime.Now.Subtract(dateTimeLastFavRequest) >= FAV_WAIT_UPDATES)
            {
                // The timestamp resets only when a request fires, so requests come at most once
                // per interval. This method sets the favourite's need but does not persist it.
                PersistanceSystem.PersistData(PersistanceKey.LAST_FAV_NEED_REQUEST, DateTime.Now.ToString());
                favoriteMoshling.moshlingNeed = MoshlingNeed.DIRTY;
                Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingDirtyRequest, new Dictionary<string, object> { { "isFavorite", true } }));
            }
        }
    }

    private bool IsTimeToUpdateNeeds()
    {
        string lastRequest = PersistanceSystem.GetValueFor(PersistanceKey.LAST_NEED_REQUEST);
        if (string.IsNullOrEmpty(lastRequest))
        {
            lastRequest = DateTime.Now.ToString();
            PersistanceSystem.PersistData(PersistanceKey.LAST_NEED_REQUEST, lastRequest);
        }

        DateTime dateTimeLastRequest = DateTime.Parse(lastRequest);

        // Example: with a six-hour interval and a stored time of 08:00, a call at 13:59 returns
        // false, while a call at 14:00 returns true and stores 14:00.
        if (DateTime.Now.Subtract(dateTimeLastRequest) >= NEED_REQUEST_WAIT_UPDATES)
        {
            PersistanceSystem.PersistData(PersistanceKey.LAST_NEED_REQUEST, DateTime.Now.ToString());

            return true;
        }

        return false;
    }

    private void GetCurrentMoshlingsNeedsStatus()
    {
        _totalMoshlingsInRooms = 0;
        _totalMoshlingsAlreadyHungry = 0;
        _totalMoshlingsAlreadyDirty = 0;
        // Counters and pool are reset here, so repeated updates never build on stale values.
        _moshlingsWithNoNeeds.Clear();

        Dictionary<int, List<int>> moshlingsInRooms = _treehouseModel.moshlingsInRooms;
        foreach (int roomIndex in moshlingsInRooms.Keys)
        {
            for (int i = 0; i < moshlingsInRooms[roomIndex].Count; i++)
            {
                int moshlingID = moshlingsInRooms[roomIndex][i];
                MoshlingModel moshlingModel = _moshlingLibrary.GetMoshlingModel(moshlingID);

                if (moshlingModel.moshlingNeed == MoshlingNeed.NONE)
                {
                    _moshlingsWithNoNeeds.Add(moshlingModel);
                }
                else if (moshlingModel.moshlingNeed == MoshlingNeed.HUNGRY)
                {
                    _totalMoshlingsAlreadyHungry++;
                }
                else if (moshlingModel.moshlingNeed == MoshlingNeed.DIRTY)
                {
                    _totalMoshlingsAlreadyDirty++;
                }

                // Every moshling in a room counts toward the total, whatever its need, and that
                // total selects the config row.
                _totalMoshlingsInRooms++;
            }
        }

        Debug.Log("[MoshlingNeedsModel] Total Moshlings In Rooms : " + _totalMoshlingsInRooms);
        Debug.Log("[MoshlingNeedsModel] Total Moshlings already Hungry : " + _totalMoshlingsAlreadyHungry);
        Debug.Log("[MoshlingNeedsModel] Total Moshlings already Dirty  : " + _totalMoshlingsAlreadyDirty);
        Debug.Log("[MoshlingNeedsModel] Total Moshlings with no needs: " + _moshlingsWithNoNeeds.Count);


    }

    private void AssignNeedsToMoshlings()
    {
        int needsConfigIndex = GetNeedsConfigIndex();

        int totalMoshlingsToBeDirty = _needsConfig[needsConfigIndex].totalDirty;
        int totalMoshlingsToBeHungry = _needsConfig[needsConfigIndex].totalHungry;

        Debug.Log("[MoshlingNeedsModel] Target Moshling Dirty  : " + totalMoshlingsToBeDirty);
        Debug.Log("[MoshlingNeedsModel] Target Moshling Hungry : " + totalMoshlingsToBeHungry);

        // Only the shortfall is added. If a need already meets or exceeds its target, the result
        // is zero or negative and that loop does not run; for example, a target of 3 dirty with 1
        // already dirty adds 2.
        totalMoshlingsToBeDirty = totalMoshlingsToBeDirty - _totalMoshlingsAlreadyDirty;
        totalMoshlingsToBeHungry = totalMoshlingsToBeHungry - _totalMoshlingsAlreadyHungry;

        Debug.Log("[MoshlingNeedsModel] Adding Moshling Dirty  : " + totalMoshlingsToBeDirty);
        Debug.Log("[MoshlingNeedsModel] Adding Moshling Hungry : " + totalMoshlingsToBeHungry);

        //assign Dirty Needs
        for (int i = 0; i < totalMoshlingsToBeDirty; i ++)
        {
            // Dirty needs are handed out first, so a small pool may leave the hungry loop with
            // fewer moshlings than asked. A null pick means the pool is empty, and the remaining
            // iterations do nothing.
            MoshlingModel model = GetRandomMoshlingsWithNoNeed();
            if(model != null)
            {
                SetMoshlingCleanNeed(model);
                Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingDirtyRequest, new Dictionary<string, object> { { "isFavorite", false } }));
            }
        }

        //assign Hungry needs
        for (int i = 0; i < totalMoshlingsToBeHungry; i++)
        {
            MoshlingModel model = GetRandomMoshlingsWithNoNeed();
            if (model != null)
            {
                // The food comes from the inventory's random recipe request and is stored on the
                // moshling, so it is saved along with the need.
                ItemModel foodRequested = _inventoryModel.RequestRandomRecipeFood();
                SetMoshlingFoodNeed(model, foodRequested);
                Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingFoodRequest, new Dictionary<string, object>()));
            }
        }
    }

    private int GetNeedsConfigIndex()
    {
        for (int i = 0; i < _needsConfig.Count; i++)
        {
            // Returns the first row whose maxMoshlings is at least the room population; for
            // example, rows of 3, 6 and 9 with 5 moshlings pick index 1. Populations above every
            // row fall back to the last row.
            if (_needsConfig[i].totalMoshlings >= _totalMoshlingsInRooms)
            {
                if(i == 0)
                {
                    return 0;
                }
                else
                {
                    return i;
                }
            }
        }

        return _needsConfig.Count - 1;
    }

    private MoshlingModel GetRandomMoshlingsWithNoNeed()
    {
        Debug.Log("_moshlingsWithNoNeeds.Count : " + _moshlingsWithNoNeeds.Count);
        if (_moshlingsWithNoNeeds.Count != 0)
        {
            // With int arguments, Random.Range excludes the upper bound, so the index is always
            // valid for the current pool.
            int randomIndex = UnityEngine.Random.Range(0, _moshlingsWithNoNeeds.Count);
            MoshlingModel model = _moshlingsWithNoNeeds[randomIndex];
            _moshlingsWithNoNeeds.RemoveAt(randomIndex);
            return model;
        }

        return null;
    }
    #endregion


    public void ClearMoshlingNeeds(int moshlingID)
    {
        // foodRequested is left in place, but SerializeAndSave only writes it for HUNGRY
        // moshlings, so it is not saved.
        _moshlingLibrary.GetMoshlingModel(moshlingID).moshlingNeed = MoshlingNeed.NONE;

        SerializeAndSave();
    }

    /// <summary>
    /// Writes the needs of moshlings currently in rooms under two keys, each comma-separated: food
    /// as "id|foodId" pairs and dirty as plain IDs, for example "4|7,9|2" and "5,11". Moshlings
    /// that are not in a room are not written.
    /// </summary>
    public void SerializeAndSave()
    {
        string foodData = "";
        string cleanData = "";
        Dictionary<int, List<int>> moshlingsInRooms = _treehouseModel.moshlingsInRooms;
        foreach (int roomIndex in moshlingsInRooms.Keys)
        {
            for (int i = 0; i < moshlingsInRooms[roomIndex].Count; i++)
            {
                int moshlingID = moshlingsInRooms[roomIndex][i];
                MoshlingModel moshlingModel = _moshlingLibrary.GetMoshlingModel(moshlingID);

                //Serialize Hungry Data
                if (moshlingModel.moshlingNeed == MoshlingNeed.HUNGRY)
                {
                    foodData += moshlingID.ToString() + "|";
                    foodData += moshlingModel.foodRequested.itemID.ToString() + ",";
                }

                //Serialize Dirty Data
                if (moshlingModel.moshlingNeed == MoshlingNeed.DIRTY)
                {
                    cleanData += moshlingID.ToString() + ",";
                }
                
            }
        }
        // Drops the trailing comma left by the loop; with no needs, both strings stay empty.
        foodData = foodData.TrimEnd(',');
        cleanData = cleanData.TrimEnd(',');

        PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLING_FOOD, foodData);
        PersistanceSystem.PersistData(PersistanceKey.TREEHOUSE_MOSHLING_DIRTY, cleanData);
    }
}
