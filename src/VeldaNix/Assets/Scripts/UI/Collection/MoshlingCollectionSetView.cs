/*
 * Base for a shelf of moshling slots. Subclasses call the Create…Entry helpers, each of which
 * instantiates a prefab, parents it under this object or a given target, sets it up and registers
 * it in a dictionary keyed by moshling ID. PlayUnlockAnimation, Refresh and GetSuperMoshlingView
 * all look slots up there, so each ID may be added only once; Dictionary.Add throws on a
 * duplicate. The playCompletedSet delegate is filled by a subclass to run its set-completion
 * sequence.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class MoshlingCollectionSetView : MonoBehaviour
{
	protected Dictionary<int, MoshlingCollectionAbstractView> _moshlingViews = new Dictionary<int, MoshlingCollectionAbstractView>();
	/// <summary>
	/// Takes pop-up, wallpaper item, egg animation prefab and final callback; while null, a
	/// completing unlock just calls onComplete.
	/// </summary>
	protected Action<ItemUnlockedInShopPopUp, ItemModel, SuperMoshlingEggFoundAnimation, Action> playCompletedSet;

	protected Color _setColour;

	/// <summary>
	/// Set by CreateSuperMoshlingSetEntry; GetSuperMoshlingView returns null while it is false.
	/// </summary>
	protected bool _superMoshlingInSet = false;

	protected MoshlingCollectionAdoptedMoshlingView _adoptedMoshlingView;

    public virtual void SetOffLineStatus(bool isOnline) {}

    protected void CreateMoshlingSetEntry(MoshlingCollectionAbstractView moshlingEntryPrefab, MoshlingModel model, int unlockedMoshlingID, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlies, MonstarModel monstarModel, Transform target = null)
	{
        MoshlingCollectionMoshlingView moshlingView = Instantiate(moshlingEntryPrefab) as MoshlingCollectionMoshlingView;
        moshlingView.name = model.moshlingInfo.filename;
        // SetParent with worldPositionStays false keeps the prefab's local layout rather than its
        // world position.
        moshlingView.transform.SetParent(target == null ? transform : target, false);

        // The moshling being unlocked right now is passed as not obtained even though its model
        // says it is, so it stays a silhouette until its animation plays; e.g. unlockedMoshlingID
        // 42 with an obtained model 42 gives false.
        moshlingView.Setup(model, (model.Obtained && model.moshlingInfo.moshlingID != unlockedMoshlingID), this, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel);

        _moshlingViews.Add(model.moshlingInfo.moshlingID, moshlingView);
	}

	protected MoshlingCollectionSuperMoshlingView CreateSuperMoshlingSetEntry(MoshlingCollectionAbstractView moshlingEntryPrefab, MoshlingModel moshlingModel, SuperMoshlingEggModel eggModel, int unlockedMoshlingID, bool setComplete, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlies, MonstarModel monstarModel, Transform target = null)
	{	
		_superMoshlingInSet = true;

        MoshlingCollectionSuperMoshlingView moshlingView = Instantiate(moshlingEntryPrefab) as MoshlingCollectionSuperMoshlingView;
        moshlingView.name = moshlingModel.moshlingInfo.filename;
        moshlingView.transform.SetParent(target == null ? transform : target, false);

        // Super slots always start with showObtained false; their look comes from the egg model
        // instead.
        moshlingView.Setup(moshlingModel, eggModel, false, this, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel);

        _moshlingViews.Add(moshlingModel.moshlingInfo.moshlingID, moshlingView);

		return moshlingView;
    }

    protected void CreateAdoptedMoshlingSetEntry(MoshlingCollectionAbstractView moshlingEntryPrefab, MoshlingModel model, int unlockedMoshlingID, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlies, MonstarModel monstarModel, Transform target = null)
    {
        MoshlingCollectionAdoptedMoshlingView moshlingView = Instantiate(moshlingEntryPrefab) as MoshlingCollectionAdoptedMoshlingView;
        moshlingView.name = model.moshlingInfo.filename;
        moshlingView.transform.SetParent(target == null ? transform : target, false);

        moshlingView.Setup(model, (model.Obtained && model.moshlingInfo.moshlingID != unlockedMoshlingID), this, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel);

        _moshlingViews.Add(model.moshlingInfo.moshlingID, moshlingView);

        // Kept for OrganizeAdoptedMoshlingRow; a second adopted entry overwrites the reference.
        _adoptedMoshlingView = moshlingView;
    }

    protected void OrganizeAdoptedMoshlingRow()
    {
        // Moves the adopted slot to sibling index 3 (the fourth child);
        // CreateAdoptedMoshlingSetEntry must have run first.
        _adoptedMoshlingView.transform.SetSiblingIndex(3);
    }

	protected string GetSetFileName(string setName)
	{
		string[] charactersToParse = { ".", " ", "-", "'" };

		StringBuilder setFileName = new StringBuilder(setName);
        for (int i = 0; i < charactersToParse.Length; i++)
        {
            // Strips periods, spaces, hyphens and apostrophes, then lowercases; e.g. "Ol'
            // Fancy-Set" becomes "olfancyset".
            setFileName.Replace(charactersToParse[i], "");
        }

		return setFileName.ToString().ToLower();
    }

	public void PlayUnlockAnimation(MoshlingInfo moshlingInfo, bool completedSet, Action<bool> onMoshlingUnlocked, SuperMoshlingEggFoundAnimation animationPrefab, ItemUnlockedInShopPopUp itemUnlockedInShopPopUp, ItemModel wallpaperItem, Action onComplete, bool isDuplicate)
    {
		// Indexing throws if no slot exists for this ID; AnimationComplete goes to the base
		// PlayUnlockAnimation as the "complete" handler.
		_moshlingViews[moshlingInfo.moshlingID].PlayUnlockAnimation(AnimationComplete);

        void AnimationComplete()
        {
			onMoshlingUnlocked(false);

			// The completion sequence needs a completed set, a registered handler and a
			// non-duplicate unlock; otherwise onComplete runs at once.
			if (completedSet && playCompletedSet != null && !isDuplicate)
			{
				playCompletedSet(itemUnlockedInShopPopUp, wallpaperItem, animationPrefab, onComplete); 
			}
			else
			{
				onComplete();
			}
		}
	}

	public void Refresh()
	{
		foreach (KeyValuePair<int, MoshlingCollectionAbstractView> kvp in _moshlingViews)
		{
			kvp.Value.RefreshIcons();
		}
	}

	public Color GetSetColour()
	{
		return _setColour;
	}

	public virtual float GetScrollPosition()
	{
        return transform.localPosition.y;
    }

    public MoshlingCollectionSuperMoshlingView GetSuperMoshlingView(int contentID)
    {
        if (_superMoshlingInSet)
        {
            return _moshlingViews[contentID] as MoshlingCollectionSuperMoshlingView;
        }
        else
        {
            return null;
        }
    }
}
