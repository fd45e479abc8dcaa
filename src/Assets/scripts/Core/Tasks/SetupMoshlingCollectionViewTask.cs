/*
 * Builds the moshling collection screen. RunTask loads the thumbnails, creates the Friendlies set
 * straight away, sets up the view, and then starts a coroutine on the view. The coroutine groups
 * every other moshling in the game by set name and creates one set per frame in alphabetical
 * order, adding to progress after each one. For each set it also decides whether to award a super
 * moshling egg or play the set-complete sequence. After the last set it orders the special sets
 * and calls the completion callback, so completion comes from the coroutine and not from RunTask.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SetupMoshlingCollectionViewTask : ITask
{
    /// <summary>
    /// Rises from 0 by _progressPerSet once for each set the coroutine creates.
    /// </summary>
    float _progress;

    MoshlingLibrary _moshlingLibrary;
    MonstarModel _monstarModel;
    LockedContentManager _lockedContentManager;
    MoshlingCollectionView _view;
    /// <summary>
    /// RunTask unlocks the back button when this is -1. Otherwise it is compared with the ID of
    /// each obtained moshling to spot one that has just been obtained for the first time.
    /// </summary>
    int _newMoshlingID;
    MoshlingModel _adoptedMoshling;
    EggInventory _eggInventory;

    Action _onComplete;
    float _progressPerSet;
    Dictionary<string, Sprite> _moshlingsThumbnails;
    Action _onReturnOnlineRetry;

    public SetupMoshlingCollectionViewTask(MoshlingLibrary moshlingLibrary, LockedContentManager lockedContentManager, MoshlingCollectionView view,
                        int newMoshlingID, MoshlingModel adoptedMoshling, EggInventory eggInventory, MonstarModel monstarModel, Action onReturnOnlineRetry)
    {
        _eggInventory = eggInventory;
        _moshlingLibrary = moshlingLibrary;
        _monstarModel = monstarModel;
        _adoptedMoshling = adoptedMoshling;
        _lockedContentManager = lockedContentManager;
        _view = view;
        _newMoshlingID = newMoshlingID;
        _onReturnOnlineRetry = onReturnOnlineRetry;
    }

    public void RunTask(Action onComplete)
    {
        _onComplete = onComplete;

        // The dictionary is keyed by sprite name and loaded once, then passed to every CreateSet
        // call. The pivot (0.5, 0) is bottom-centre.
        _moshlingsThumbnails = AssetBundleLibrary.Instance.LoadAllSprites(AssetBundleType.MOSHLING, "thumbnails", new Vector2(0.5f, 0));

        CreateCustomSet();

        if(_newMoshlingID == -1 && !_lockedContentManager.IsUnlocked(LockedContentType.MoshlingCollectionBackButton))
        {
            _lockedContentManager.UnlockContent(LockedContentType.MoshlingCollectionBackButton);
        }

        var numObtained = _moshlingLibrary.GetMoshlingsObtainedAmount();
        // numObtained repeats the call made for the first argument, so the view receives the same
        // obtained count twice.
        _view.Setup(_moshlingLibrary.GetMoshlingsObtainedAmount(), numObtained, _lockedContentManager,
                    _adoptedMoshling, _eggInventory, _moshlingLibrary, _onReturnOnlineRetry);

        _view.RefreshMoshlingCounter(false);

        // The task is not a MonoBehaviour, so the view hosts the coroutine. If the view is
        // disabled or destroyed the coroutine stops and _onComplete is never called.
        _view.StartCoroutine(IterateOverAndCreateSets());
    }

    public float GetTaskProgress()
    {
        return _progress;
    }

    void CreateCustomSet()
    {
        // Holds the library's custom moshlings followed by only the obtained Friendlies;
        // unobtained Friendlies are not added.
        List<MoshlingModel> customMoshlingsinSet = new List<MoshlingModel>();

        customMoshlingsinSet.AddRange(_moshlingLibrary.GetCustomMoshlings());

        //Treat obtained Friendlies as custom.
        MoshlingModel[] royalArray = _moshlingLibrary.MoshlingSets["Friendlies"].moshlings;
        for (int i = 0; i < royalArray.Length; i++)
        {
            if (royalArray[i].Obtained)
            {
                customMoshlingsinSet.Add(royalArray[i]);
            }
        }

        // The colours here are fixed, not read from MoshlingSets, and true fills the argument that
        // the other sets fill with containsSuperMoshling.
        _view.CreateSet("Friendlies", new Color32(230, 230, 230, 255), new Color32(51, 172, 224, 255), customMoshlingsinSet, _newMoshlingID, true,
                        _moshlingsThumbnails, _adoptedMoshling, _moshlingLibrary, _monstarModel, _onReturnOnlineRetry);
    }

    IEnumerator IterateOverAndCreateSets()
    {
        // Friendlies are skipped because CreateCustomSet already shows them.
        Dictionary<string, List<MoshlingModel>> moshlingSets = new Dictionary<string, List<MoshlingModel>>();
        MoshlingInfo info;
        List<int> moshlingCodes = _moshlingLibrary.GetAllMoshlingsInGame();
        MoshlingModel model;
        for (int i = 0; i < moshlingCodes.Count; i++)
        {
            model = _moshlingLibrary.MoshlingDictionary[moshlingCodes[i]];
            info = model.moshlingInfo;
            if (info.setName != "Friendlies")
            {
                if (!moshlingSets.ContainsKey(info.setName))
                {
                    moshlingSets.Add(info.setName, new List<MoshlingModel>());
                }
                moshlingSets[info.setName].Add(model);
            }
        }
        // For example, 8 sets give 0.125 each, so progress reaches about 1 after the last set.
        _progressPerSet = 1f / moshlingSets.Count;

        // ORDER KEYS ALPHABETICALLY! THIS IS IMPORTANT FOR SUPER MOSHLING ORDERING
        var sortedKeys = moshlingSets.Keys.ToList();
        // Set names are sorted with the default string comparer, which is culture-sensitive.
        sortedKeys.Sort();

        // This is never reset between sets. Once an egg has been awarded, the tutorial event below
        // is raised again after every later set.
        int existingSuperMoshlings = 0;
        foreach(var setName in sortedKeys)
        {
            int superMoshlingID = -1;
            bool superMoshlingExists = false;
            bool containsSuperMoshling = false;
            int numMoshlingsObtained = 0;
            // Becomes true only when the new moshling is in this set, is obtained, and the library
            // holds exactly one of it.
            bool isFirstMoshlingInSet = false;
            for (int i = 0; i < moshlingSets[setName].Count; i++)
            {
                if (moshlingSets[setName][i].Obtained)
                {
                    numMoshlingsObtained++;
                    if (moshlingSets[setName][i].moshlingInfo.moshlingID == _newMoshlingID)
                    {
                        if (_moshlingLibrary.GetMoshlingCount(_newMoshlingID) > 1)
                        { // Don't count as first
                            isFirstMoshlingInSet = false;
                        }
                        else
                        {
                            isFirstMoshlingInSet = true;
                        }
                    }
                }

                if (moshlingSets[setName][i].moshlingInfo.isSuperMoshling)
                {
                    if (!moshlingSets[setName][i].Obtained)
                    {
                        // Only an unobtained super moshling is recorded, and if a set has several,
                        // the last one wins. superMoshlingExists counts obtained ones too.
                        superMoshlingID = moshlingSets[setName][i].moshlingInfo.moshlingID;
                    }
                    superMoshlingExists = true;
                }
            }

            // Need 4 completed, or 5 and super existing, for set to be complete
            if (numMoshlingsObtained == 4 || (numMoshlingsObtained == 5 && superMoshlingExists))
            {
                if (isFirstMoshlingInSet && numMoshlingsObtained == 4)
                {
                    _view.EnableSetCompleteSequence();
                }

                // containsSuperMoshling is still false at this point, so the result depends on
                // whether the set was just completed and whether an unobtained super moshling is
                // waiting.
                if (!containsSuperMoshling && !isFirstMoshlingInSet && superMoshlingID != -1)
                {
                    EventManager.Instance.TriggerEvent(new AwardSuperMoshlingEggEvent(superMoshlingID, false));
                    existingSuperMoshlings++;
                }

                if(numMoshlingsObtained == 5 && superMoshlingExists)
                {
                    containsSuperMoshling = true;
                }
                else
                {
                    // With 5 obtained the flag is always true. Otherwise it is false only when the
                    // new moshling has just completed this set.
                    containsSuperMoshling = !isFirstMoshlingInSet;
                }
            }

            if(existingSuperMoshlings > 0)
            {
                string tipType = (existingSuperMoshlings == 1) ? "tutorial_collection_existing_supermoshling_one" : "tutorial_collection_existing_supermoshling_many";
                EventManager.Instance.TriggerEvent(new TutorialEvent(tipType));
            }

            MoshlingSet set = _moshlingLibrary.MoshlingSets[setName];
            _view.CreateSet(setName, set.colour, set.textColour, moshlingSets[setName], _newMoshlingID, containsSuperMoshling, _moshlingsThumbnails, 
                            _adoptedMoshling, _moshlingLibrary, _monstarModel, _onReturnOnlineRetry);
            
            _progress += _progressPerSet;

            // Creating one set per frame spreads the work across frames.
            yield return new WaitForEndOfFrame();
        }

        _view.OrderSpecialSets();

        _onComplete();
    }
}
