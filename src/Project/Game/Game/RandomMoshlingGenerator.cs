/*
 * Decides which moshling id a hatch gives: a new unique one or a duplicate of an owned one. The
 * constructor takes the parser's buckets (rarity, then sets, then ids) and strips obtained and
 * pre-chosen ids, so the buckets hold only ids still to be won. Unique picks choose a weighted
 * rarity, a random set, then rare or normal, and queue into a persisted pre-chosen pool.
 * GetMoshlingToHatch reads the front of that pool or rolls a duplicate.
 * RemoveMoshlingFromHatchBuckets must follow each award to dequeue it and update the persisted
 * consecutive-duplicate counter.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class RandomMoshlingGenerator
{
    /// <summary>
    /// Once this many unique moshlings are collected, the consecutive-duplicate cap in
    /// GetMoshlingToHatch stops applying.
    /// </summary>
    const int MAX_CONSECUTIVE_ENABLE_MOSHLINGS = 135;
    const int MAX_CONSECUTIVE_DUPS = 3;
    const int MOSHLINGS_TO_PRE_PICK = 4;
    const int ADOPTABLE_MOSHLINGS_TO_GENERATE = 9;

    MoshlingLibrary _moshlingLibrary;
    MoshlingsParser _moshlingsParser;

    /// <summary>
    /// Key is set rarity; each value is a list of sets, each a list of moshling ids not yet
    /// obtained or queued.
    /// </summary>
    Dictionary<int, List<List<int>>> _hatchBuckets;
    /// <summary>
    /// Cached total of ids left in all buckets, refreshed only in the constructor and on the
    /// exhaustion path of GetMoshlingToHatch.
    /// </summary>
    int _moshlingLeftInHatchBucket;
    List<float> _setRarityChances;
    float _rareMoshlingChance;
    /// <summary>
    /// Maps a unique-collected threshold to the chance of a duplicate once that threshold is
    /// reached.
    /// </summary>
    Dictionary<int, float> _duplicateChances;
    List<int> _obtainedMoshlings;
    int _uniqueMoshlingCollected;

    /// <summary>
    /// Ids queued for upcoming unique hatches, persisted as a comma list; index 0 is the next
    /// unique to award.
    /// </summary>
    public List<int> preChosenUniqueMoshlingPool { get; private set; }
    /// <summary>
    /// Filled by GenerateAdoptableMoshlings with nine distinct ids from 1 to 30.
    /// </summary>
    public readonly List<int> adoptableMoshlings = new List<int>();

    public RandomMoshlingGenerator(MoshlingLibrary moshlingLibrary, MoshlingsParser moshlingsParser)
    {
        Debug.Log("[RandomMoshlingGenerator] RandomMoshlingGenerator constructor");
        _moshlingsParser = moshlingsParser;
        _moshlingLibrary = moshlingLibrary;
        _hatchBuckets = _moshlingsParser.hatchBuckets;
        _setRarityChances = _moshlingsParser.setRarityChances;
        _rareMoshlingChance = _moshlingsParser.rareMoshlingChance;
        _duplicateChances = _moshlingsParser.duplicateChances;
        _obtainedMoshlings = moshlingLibrary.MoshlingObtained;

        preChosenUniqueMoshlingPool = new List<int>();

        // Obtained ids go first, then the saved queue is loaded and its ids removed too, so no id
        // sits both in a bucket and in the queue.
        RemoveAlreadyObtainedMoshlingsFromBuckets();
        if (_moshlingLibrary.GetMoshlingsObtainedAmount() > 1)
        {
            LoadListOfPreChosenMoshlingsToHatch();
        }
        RemovePreChosenMoshlingsFromBuckets();

        // Counted only after both removals, so it reflects ids still available to pick.
        _moshlingLeftInHatchBucket = GetMoshlingLeftInHatchBucket();

        CalculateUniqueMoshlingCollected();
        MoshlingHatchProgressAnalytics();
    }


    void CalculateUniqueMoshlingCollected()
    {
        int totalObtainedMoshlings = _moshlingLibrary.GetObtainedMoshlings(false).Count;
        int friendliesAmount = _moshlingLibrary.GetFriendliesAmount();
        // Friendlies are subtracted from the obtained list, e.g. 40 obtained with 5 friendlies
        // gives 35 unique.
        _uniqueMoshlingCollected = totalObtainedMoshlings - friendliesAmount;
        Debug.LogWarning("[RandomMoshlingGenerator] ** CalculateUniqueMoshlingCollected : " + _uniqueMoshlingCollected);
    }
    void MoshlingHatchProgressAnalytics()
    {
        Debug.LogWarning("[RandomMoshlingGenerator] ** MoshlingLeftInHatchBucket : " + _moshlingLeftInHatchBucket);

        int totalMoshlingsNoFriends = _moshlingLibrary.GetMoshlingsObtainedAmount() - _moshlingLibrary.GetFriendliesAmount();
        Debug.LogWarning("[RandomMoshlingGenerator] ** TotalZooNoFriend : " + totalMoshlingsNoFriends);

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.TriggerEvent(new FacebookAnalyticEvent(
                                            AnalyticNames.MoshlingHatchProgress, new Dictionary<string, object>() {
                { "moshlingLeftInHatchBucket", _moshlingLeftInHatchBucket},
                { "uniqueMoshlingCollected", _uniqueMoshlingCollected},
                { "totalMoshlingNoFriends", totalMoshlingsNoFriends}
                                            }));
    }
    void RemoveAlreadyObtainedMoshlingsFromBuckets()
    {
        for (int i = 0; i < _obtainedMoshlings.Count; i++)
        {
            RemoveMoshlingForBucket(_obtainedMoshlings[i]);
        }
    }
    void RemovePreChosenMoshlingsFromBuckets()
    {
        for (int i = 0; i < preChosenUniqueMoshlingPool.Count; i++)
        {
            RemoveMoshlingForBucket(preChosenUniqueMoshlingPool[i]);
        }
    }
    /// <summary>
    /// Removes only the first occurrence found across all rarities, and drops a set once it becomes
    /// empty so empty sets are never picked.
    /// </summary>
    void RemoveMoshlingForBucket(int MoshlingId)
    {
        foreach (KeyValuePair<int, List<List<int>>> hatchBucket in _hatchBuckets)
        {
            int j = 0;
            while (j < hatchBucket.Value.Count)
            {
                if (hatchBucket.Value[j].Contains(MoshlingId))
                {
                    hatchBucket.Value[j].Remove(MoshlingId);

                    if (hatchBucket.Value[j].Count == 0)
                    {
                        hatchBucket.Value.Remove(hatchBucket.Value[j]);
                    }
                    return;
                }
                j++;
            }
        }
    }
    //ADOPTABLE MOSHLINGS
    public void GenerateAdoptableMoshlings()
    {
        Debug.Log("[RandomMoshlingGenerator] GenerateAdoptableMoshlings");
        for (int i = 0; i < ADOPTABLE_MOSHLINGS_TO_GENERATE; i++)
        {
            int customID = GetUniqueCustomID(adoptableMoshlings);
            adoptableMoshlings.Add(customID);
        }
        SetupFullSetStarterMoshlingPool();
    }
    /// <summary>
    /// Random.Range with ints excludes the upper bound, so values run from 1 to 30; it retries
    /// recursively on a clash and ends only while fewer than 30 ids are already selected.
    /// </summary>
    int GetUniqueCustomID(List<int> selectedIDs)
    {
        int uniqueRandomID = UnityEngine.Random.Range(1, 31);
        if (selectedIDs.Contains(uniqueRandomID))
            uniqueRandomID = GetUniqueCustomID(selectedIDs);
        return uniqueRandomID;
    }
    /// <summary>
    /// Needs a rarity 0 bucket with at least one set; the whole chosen set is queued and removed
    /// from the bucket before the queue is saved.
    /// </summary>
    void SetupFullSetStarterMoshlingPool()
    {
        Debug.LogWarning("[RandomMoshlingGenerator] ** SetupStarterMoshlingPool **");

        int setRarity = 0;
        List<List<int>> moshlingSets = _hatchBuckets[setRarity];
        int set = UnityEngine.Random.Range(0, moshlingSets.Count);
        int i = 0;
        int loopLimit = moshlingSets[set].Count;
        while (i < loopLimit)
        {
            int starterMoshlingIds = moshlingSets[set][i];
            preChosenUniqueMoshlingPool.Add(starterMoshlingIds);
            Debug.LogWarning("[RandomMoshlingGenerator] starterMoshlingIds " + starterMoshlingIds);
            i++;
        }
        moshlingSets.Remove(moshlingSets[set]);

        PersistAvailableMoshlingsList();

        RemovePreChosenMoshlingsFromBuckets();
    }

    void PersistAvailableMoshlingsList()
    {

        // Ids are joined with commas, e.g. 12, 7, 30 becomes "12,7,30", the format
        // LoadListOfPreChosenMoshlingsToHatch splits.
        StringBuilder idList = new StringBuilder();
        for (int i = 0; i < preChosenUniqueMoshlingPool.Count; i++)
        {
            if (i > 0)
            {
                idList.Append(',');
            }

            idList.Append(preChosenUniqueMoshlingPool[i]);


        }
        PersistanceSystem.PersistData(PersistanceKey.PRE_DOWNLOADED_MOSHLINGS, idList.ToString());
    }
    void LoadListOfPreChosenMoshlingsToHatch()
    {
        Debug.Log("[RandomMoshlingGenerator] LoadListOfPreChosenMoshlingsToHatch");
        string moshlingString = PersistanceSystem.GetValueFor(PersistanceKey.PRE_DOWNLOADED_MOSHLINGS);

        // Empty entries are dropped, and int.Parse throws on any entry that is not a number.
        string[] moshlingStrings = moshlingString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        preChosenUniqueMoshlingPool.Clear();
        for (int i = 0; i < moshlingStrings.Length; i++)
        {
            var moshlingId = int.Parse(moshlingStrings[i]);
            Debug.LogWarning("[RandomMoshlingGenerator] ** ** PreChosenMoshlingsToHatch : " + moshlingId);

            // A -1 entry means a pick found nothing, so it is left out of the queue.
            if (moshlingId != -1)
                preChosenUniqueMoshlingPool.Add(moshlingId);
        }

        // When the saved queue yields nothing usable, four fresh ids are picked and saved.
        if (preChosenUniqueMoshlingPool.Count == 0)
        {
            PickUniqueMoshlingsToHatch();
        }
    }
    void PickUniqueMoshlingsToHatch()
    {
        Debug.LogWarning("[RandomMoshlingGenerator] PickUniqueMoshlingsToHatch");
        // Each pick removes its id from the buckets, so the four are distinct; a pick returns -1
        // once no rarity has sets left.
        for (int i = 0; i < MOSHLINGS_TO_PRE_PICK; i++)
        {
            int moshlingId = SelectRandomUniqueMoshling();
            preChosenUniqueMoshlingPool.Add(moshlingId);
        }

        PersistAvailableMoshlingsList();
    }
    int GetMoshlingLeftInHatchBucket()
    {
        int total = 0;
        foreach (KeyValuePair<int, List<List<int>>> hatchBucket in _hatchBuckets)
        {
            for (int i = 0; i < hatchBucket.Value.Count; i++)
            {
                total += hatchBucket.Value[i].Count;
            }
        }
        return total;
    }
    int SelectRandomUniqueMoshling()
    {
        Debug.Log("[RandomMoshlingGenerator] SelectRandomUniqueMoshling");
        int setRarity = -1;
        int randomUniqueMoshlingId = -1;

        setRarity = PickRandomRarity();

        if (setRarity != -1)
        {
            Debug.Log("[RandomMoshlingGenerator] SelectRandomUniqueMoshling from set rarity : " + setRarity);
            randomUniqueMoshlingId = GetMoshlingWithSetRarity(setRarity);
        }
        return randomUniqueMoshlingId;
    }

    /// <summary>
    /// Walks the available rarities adding their chances. Example: available 0 and 2 with chances
    /// 0.5 and 0.2 and a roll of 0.6 gives 0.5 then 0.7, so rarity 2; a roll of 0.8 passes every
    /// sum and falls back to the last available rarity. Returns -1 when none are available.
    /// </summary>
    int PickRandomRarity()
    {
        List<int> setRaritiesAvailable = GetAvailableSetRarities();

        float randomRarityIndex = UnityEngine.Random.value;
        int rarityToReturn = -1;
        if (setRaritiesAvailable.Count > 0)
        {
            float cumulativeChance = 0f;
            for (int i = 0; i < setRaritiesAvailable.Count; i++)
            {
                cumulativeChance += _setRarityChances[setRaritiesAvailable[i]];
                if (randomRarityIndex < cumulativeChance)
                {
                    rarityToReturn = setRaritiesAvailable[i];
                    return rarityToReturn;
                }
            }

            Debug.Log("[RandomMoshlingGenerator] PickRandomRarity : Rarity picked has no more elements, so choosing the next one...");
            //we did not return a rarity meaning we didnt reach the chance amount, so return next one.
            rarityToReturn = setRaritiesAvailable[setRaritiesAvailable.Count - 1];
            return rarityToReturn;
        }
        else
        {
            Debug.Log("[RandomMoshlingGenerator] PickRandomRarity : No more unique Moshling available !");
        }
        return rarityToReturn;
    }
    List<int> GetAvailableSetRarities()
    {
        List<int> setRarityList = new List<int>();
        // Only keys from 0 up to one less than the dictionary count are checked.
        for (int i = 0; i < _hatchBuckets.Count; i++)
        {
            if (_hatchBuckets.ContainsKey(i) && _hatchBuckets[i].Count > 0)
            {
                setRarityList.Add(i);
            }
        }
        return setRarityList;
    }
    //returns -1 if no moshling is returned for this rarity
    int GetMoshlingWithSetRarity(int setRarity)
    {
        if (!_hatchBuckets.ContainsKey(setRarity))
        {
            Debug.LogWarning("[RandomMoshlingGenerator] GetMoshlingWithSetRarity - Error hatch bucket is missing the set rarity !");
            return -1;
        }

        List<List<int>> moshlingSets = _hatchBuckets[setRarity];
        if (moshlingSets.Count == 0)
        {
            Debug.LogWarning("[RandomMoshlingGenerator] GetMoshlingWithSetRarity - Error This setRarity is out of sets !");
            // An empty rarity key is removed from the dictionary.
            _hatchBuckets.Remove(setRarity);
            return -1;
        }
        int set = UnityEngine.Random.Range(0, moshlingSets.Count);
        List<int> bucket = moshlingSets[set];
        List<int> rareMoshlingList = new List<int>();
        List<int> normalMoshlingList = new List<int>();
        for (int m = 0; m < bucket.Count; m++)
        {
            MoshlingInfo moshlingInfo = _moshlingLibrary.GetMoshlingInfo(bucket[m]);
            int rarity = moshlingInfo.rarity;
            int id = bucket[m];
            // Rarity 0 counts as normal; any other value counts as rare.
            if (rarity == 0)
            {
                normalMoshlingList.Add(id);
            }
            else
            {
                rareMoshlingList.Add(id);
            }
        }
        // Rare is tried first if rolled, then normal, then rare as the last fallback.
        bool hasGottenRareMoshling = ChooseRareMoshling();
        if (hasGottenRareMoshling && rareMoshlingList.Count > 0)
        {
            Debug.Log("[RandomMoshlingGenerator] GetMoshlingWithSetRarity : Getting a RARE Moshling !");
            return RemoveAndReturnMoshlingFromBucket(rareMoshlingList);
        }
        else if (normalMoshlingList.Count > 0)
        {
            return RemoveAndReturnMoshlingFromBucket(normalMoshlingList);
        }
        return RemoveAndReturnMoshlingFromBucket(rareMoshlingList);
    }

    bool ChooseRareMoshling()
    {
        float randomValue = UnityEngine.Random.value;
        // With a rare chance of 0.1 the threshold is 0.9, so roughly one roll in ten passes.
        var threshold = 1f - _rareMoshlingChance;
        return randomValue > threshold;
    }
    int RemoveAndReturnMoshlingFromBucket(List<int> bucket)
    {
        int moshlingId = bucket.RandomValue();
        // Taking the id out of the buckets here keeps later picks from returning it again.
        RemoveMoshlingForBucket(moshlingId);
        return moshlingId;
    }
    public int GetMoshlingToHatch(bool forceUniqueMoshling = false)
    {
        Debug.LogWarning("[RandomMoshlingGenerator] ** GetMoshlingToHatch **");
        // The counter is stored as text and parsed on each call.
        int consecutiveDups = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.CONSECUTIVE_DUPS));
        bool hasGottenDuplicate = false;
        Debug.LogWarning("[RandomMoshlingGenerator] ** ConsecutiveDups : " + consecutiveDups);

        if (!forceUniqueMoshling)
        {
            hasGottenDuplicate = ShouldGetDuplicateMoshling();
        }

        //check if max consecutive dups reached
        if (consecutiveDups >= MAX_CONSECUTIVE_DUPS
            && _uniqueMoshlingCollected < MAX_CONSECUTIVE_ENABLE_MOSHLINGS)
        {
            hasGottenDuplicate = false;
        }

        int moshlingId;
        if (!hasGottenDuplicate)
        {
            if (preChosenUniqueMoshlingPool.Count == 0)
            {
                PickUniqueMoshlingsToHatch();
            }
            // The id is read but left in the queue; RemoveMoshlingFromHatchBuckets dequeues it
            // after the award.
            moshlingId = preChosenUniqueMoshlingPool[0];
        }
        else
        {
            moshlingId = GetRandomDuplicateMoshlingId();
        }

        //No moshlings left in the buckets, evaluate if we are done
        if (!hasGottenDuplicate && moshlingId == -1)
        {
            _moshlingLeftInHatchBucket = GetMoshlingLeftInHatchBucket();

            if (_moshlingLeftInHatchBucket != 0)
            {
                Debug.LogError("[RandomMoshlingGenerator] Error : Something went wrong !!!");
                EventManager eventManager = Singleton<EventManager>.Instance;
                eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.Error, new Dictionary<string, object>() { { "message", "not_unique" } }));

                // Writing 4 puts the counter above the cap of 3, so the next call takes the unique
                // path while under the 135 limit.
                PersistanceSystem.PersistData(PersistanceKey.CONSECUTIVE_DUPS, "" + MOSHLINGS_TO_PRE_PICK);
                _moshlingLibrary.MoshlingGenerator.ClearPrePickedMoshlings();
            }
            hasGottenDuplicate = true;
            moshlingId = GetRandomDuplicateMoshlingId();
        }

        var previousMoshling = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.PREVIOUS_MOSHLING_AWARED));
        // A repeat of the last award gets one reroll from the duplicate pool and is reported if it
        // repeats again.
        if (previousMoshling == moshlingId)
        {
            Debug.Log("[RandomMoshlingGenerator] I got the same Moshling just before, so trying to get a new one");
            moshlingId = GetRandomDuplicateMoshlingId();
            if (previousMoshling == moshlingId)
            {
                Debug.LogError("[RandomMoshlingGenerator] Still got the same, unlucky!");
                EventManager eventManager = Singleton<EventManager>.Instance;
                eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.Error, new Dictionary<string, object>() { { "message", "same_dup" } }));
            }
        }

        Debug.LogWarning("[RandomMoshlingGenerator] ** GetMoshlingToHatch : " + moshlingId);
        return moshlingId;
    }
    /// <summary>
    /// Removes the id only from the queue, not the buckets, then records it as the previous award
    /// and updates the duplicate counter.
    /// </summary>
    public void RemoveMoshlingFromHatchBuckets(int moshlingID)
    {
        Debug.LogWarning("[RandomMoshlingGenerator] ** RemoveMoshlingFromHatchBuckets ** " + moshlingID);
        preChosenUniqueMoshlingPool.Remove(moshlingID);

        PersistAvailableMoshlingsList();

        PersistanceSystem.PersistData(PersistanceKey.PREVIOUS_MOSHLING_AWARED, moshlingID + "");

        CheckForConsecutiveDups(moshlingID);
    }
    void CheckForConsecutiveDups(int moshlingID)
    {
        int consecutiveDups = int.Parse(PersistanceSystem.GetValueFor(PersistanceKey.CONSECUTIVE_DUPS));
        // A count above one counts as a duplicate, so the library is expected to already include
        // this hatch.
        if (_moshlingLibrary.GetMoshlingCount(moshlingID) > 1)
        {
            Debug.LogWarning("[RandomMoshlingGenerator] **  You got a duplicate Moshling");
            consecutiveDups++;
            if (_moshlingLeftInHatchBucket != 0)
            {
                EventManager eventManager = Singleton<EventManager>.Instance;
                eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingHatchedIsUnique, new Dictionary<string, object>() {
                            {"isDuplicate",  true}
                }));

                eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingHatchConsecutiveDup, new Dictionary<string, object>()
                   , consecutiveDups));
            }
            else
            {//finish buckets -> everything is moshling !
                // With the buckets exhausted every hatch is a duplicate, so the counter resets
                // instead of growing.
                consecutiveDups = 0;
            }
        }
        else
        {
            Debug.LogWarning("[RandomMoshlingGenerator] **  You got a Unique Moshling");
            _uniqueMoshlingCollected++;
            consecutiveDups = 0;

            EventManager eventManager = Singleton<EventManager>.Instance;
            eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingHatchedIsUnique, new Dictionary<string, object>() {
                            {"isDuplicate",  false}
                }));
        }
        PersistanceSystem.PersistData(PersistanceKey.CONSECUTIVE_DUPS, consecutiveDups + "");
    }

    public void ClearPrePickedMoshlings()
    {
        Debug.Log("[RandomMoshlingGenerator] ClearPrePickedMoshlings");
        preChosenUniqueMoshlingPool.Clear();
        PersistAvailableMoshlingsList();
    }


    //DUPLICATE CHANCES
    bool ShouldGetDuplicateMoshling()
    {
        var randomValue = UnityEngine.Random.value;
        float chanceOfGettingDuplicateMoshling = GetDuplicateChance();
        return randomValue < chanceOfGettingDuplicateMoshling;
    }
    float GetDuplicateChance()
    {
        float chance = 0f;
        // Keeps the value of the last entry enumerated whose key is at most the unique count; with
        // ascending keys, e.g. 0:0.1, 20:0.3, 50:0.5 and 35 unique, that gives 0.3.
        foreach (var duplicateChance in _duplicateChances)
        {
            if (_uniqueMoshlingCollected >= duplicateChance.Key)
            {
                chance = duplicateChance.Value;
            }
        }
        Debug.LogWarning("[RandomMoshlingGenerator] ** GetDuplicateChance : " + chance);
        return chance;
    }

    int GetRandomDuplicateMoshlingId()
    {
        Debug.Log("[RandomMoshlingGenerator] GetRandomDuplicateMoshlingId");
        return DuplicableMoshlingsList().RandomValue();
    }

    List<int> DuplicableMoshlingsList()
    {
        List<int> dupableMoshlingList = new List<int>();
        for (int i = 0; i < _obtainedMoshlings.Count; i++)
        {
            var moshlingId = _obtainedMoshlings[i];
            // Only obtained ids below 10000 that are not super moshlings can be handed out as
            // duplicates.
            if (moshlingId < 10000 && !_moshlingLibrary.GetMoshlingInfo(moshlingId).isSuperMoshling)
                dupableMoshlingList.Add(_obtainedMoshlings[i]);
        }
        return dupableMoshlingList;
    }

}
