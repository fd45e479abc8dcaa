/*
 * Builds one named set shelf. Setup localizes and tints the label and shelf, then creates a super
 * slot for the super entry and regular slots for the rest, counting obtained regular ones. A
 * completed set other than friendlies gets its finished background at once; otherwise the
 * background is tinted. It installs PlayCompletedSetAnimation as playCompletedSet: the background
 * fills in, an optional wallpaper pop-up shows, then AwardMonstarEvent is raised and, when the set
 * has a super moshling, its egg sequence plays.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class MoshlingCollectionSingleSetView : MoshlingCollectionSetView
{
    [SerializeField]
    protected Text _setLabel;
	[SerializeField]
	protected Image _setBackground;
    [SerializeField]
    private Image _setBackgroundAnimation;
    [SerializeField]
	protected Image _shelfImage;
	[SerializeField]
	protected List<Image> _backgroundTexturesToHide;

	[SerializeField]
	protected GameObject _particleHolder;
	[SerializeField]
	protected AudioClip _setCompletedSound;

	/// <summary>
	/// Stays -1 when the list holds no super moshling; -1 makes Setup skip hiding eggs.
	/// </summary>
	int _superMoshlingID;
	string _setName;

	MoshlingCollectionSuperMoshlingView _moshlingCollectionSuperMoshlingView;

	public void Setup(MoshlingCollectionMoshlingView moshlingEntryPrefab, MoshlingCollectionSuperMoshlingView superMoshlingPrefab, string setName, Color setColour, Color textColour, List<MoshlingModel> moshlings, 
		              int unlockedMoshlingID, bool completedSet, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, 
					  bool isFriendlies, MonstarModel monstarModel, SuperMoshlingEggModel eggModel, Action onOnlineRetry)
	{
		_setColour = setColour;
		_setName = setName;

		// The key is "moshling_set_" plus the lowercased set name, and the looked-up text is
		// uppercased.
		_setLabel.text = LocalizationManager.GetText("moshling_set_" + setName.ToLower()).ToUpper();

		_setLabel.color = textColour;
		_shelfImage.color = setColour;

		_superMoshlingID = -1;
		_moshlingCollectionSuperMoshlingView = null;
        
        int obtainedCount = 0;

        for (int i = 0; i < moshlings.Count; i++)
		{
			if (moshlings[i].moshlingInfo.isSuperMoshling)
			{
				_moshlingCollectionSuperMoshlingView = CreateSuperMoshlingSetEntry(superMoshlingPrefab, moshlings[i], eggModel, unlockedMoshlingID, completedSet, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel);
				_moshlingCollectionSuperMoshlingView.SetOnlineRetryCallback(onOnlineRetry);

				_superMoshlingID = moshlings[i].moshlingInfo.moshlingID;
			}
			else
			{
				CreateMoshlingSetEntry(moshlingEntryPrefab, moshlings[i], unlockedMoshlingID, moshlingsThumbnails, moshlingLibrary, isFriendlies, monstarModel);

                if (moshlings[i].Obtained)
                    obtainedCount++;
            }
		}

		if (completedSet && setName.ToLower() != "friendlies")
		{
			_setBackground.sprite = MoshlingLoader.GetSetBackground(setName);

			for (int i = 0; i < _backgroundTexturesToHide.Count; i++)
			{
				_backgroundTexturesToHide[i].gameObject.SetActive(false);
			}
		}
		else
		{
            // When four regular moshlings are obtained but the set is not completed, the super
            // slot's egg and not-found images are hidden.
            if (obtainedCount == 4 && _superMoshlingID != -1)
            {
                ((MoshlingCollectionSuperMoshlingView)_moshlingViews[_superMoshlingID]).HideEggs();
            }
            _setBackground.color = setColour;
		}

		// Registered last so the base PlayUnlockAnimation can start the completion sequence after
		// an unlock.
		playCompletedSet = PlayCompletedSetAnimation;
	}

	public override void SetOffLineStatus(bool isOnline)
	{
		if (_moshlingCollectionSuperMoshlingView != null)
		{
			_moshlingCollectionSuperMoshlingView.SetOffLineStatus(isOnline);
		}
	}

	// Set completed
	private void PlayCompletedSetAnimation(ItemUnlockedInShopPopUp itemUnlockedInShopPopUp, ItemModel wallpaperItem, SuperMoshlingEggFoundAnimation animationPrefab, Action onComplete)
	{
		// Starting at zero fill lets the tween below reveal the finished background over 1.5
		// seconds.
		_setBackgroundAnimation.fillAmount = 0;
		_setBackgroundAnimation.sprite = MoshlingLoader.GetSetBackground(_setName);
		_setBackgroundAnimation.gameObject.SetActive(true);

		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _setCompletedSound, 1f));

		RectTransform t = _particleHolder.transform as RectTransform;

		_particleHolder.SetActive(true);

		// The particle holder slides to anchored position (670, 0) on the same 1.5 s InCubic curve
		// as the fill, and its particle system stops when it arrives.
		t.DOAnchorPos(new Vector2(670, 0), 1.5f).SetEase(Ease.InCubic).OnComplete(()=> {
			_particleHolder.GetComponent<ParticleSystem>().Stop();
		}); ;

		_setBackgroundAnimation.DOFillAmount(1, 1.5f).SetEase(Ease.InCubic).OnComplete(() => {

			if (wallpaperItem != null)
			{
				// With a wallpaper reward, the prize is awarded only after the pop-up's callback
				// fires; without one it is awarded immediately.
				itemUnlockedInShopPopUp.Setup(wallpaperItem, ()=> 
				{
                    AwardMonstarPrize(animationPrefab, onComplete);
                });
			}
			else
			{
				AwardMonstarPrize(animationPrefab, onComplete);
			}

			// These are the same textures Setup hides for a set that loads already completed.
			for (int i = 0; i < _backgroundTexturesToHide.Count; i++)
			{
				_backgroundTexturesToHide[i].gameObject.SetActive(false);
			}
		});
	}

	private void AwardMonstarPrize(SuperMoshlingEggFoundAnimation animationPrefab, Action onComplete)
	{
		// Everything after the 175 award tagged "CompletingASet" runs in its callback. With a
		// super moshling, the hatch sound plays, the egg is awarded and hidden, and the egg
		// animation is parented under "GameCanvas". onComplete waits for that animation; otherwise
		// it runs at once.
		Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent(175, "CompletingASet", () =>
		{
            if (_superMoshlingInSet)
            {
                AudioClip hatchClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_moshlingcollection", "SMHatch");
                Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC_ONCE, hatchClip, 1f));

                Singleton<EventManager>.Instance.TriggerEvent(new AwardSuperMoshlingEggEvent(_superMoshlingID, true));

                ((MoshlingCollectionSuperMoshlingView)_moshlingViews[_superMoshlingID]).HideEggs();

                SuperMoshlingEggFoundAnimation eggFoundAnimation = Instantiate(animationPrefab);
                eggFoundAnimation.transform.SetParent(GameObject.Find("GameCanvas").transform, false);
                eggFoundAnimation.Setup(_moshlingViews[_superMoshlingID] as MoshlingCollectionSuperMoshlingView);
                eggFoundAnimation.StartAnimation(()=>
                {
					// Trigger Tutorial
					Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_collection_existing_supermoshling_one", null, null, false, false, 5f, true));

                    onComplete();
                });
            }
            else
            {
                onComplete();
            }
        }));
    }
}
