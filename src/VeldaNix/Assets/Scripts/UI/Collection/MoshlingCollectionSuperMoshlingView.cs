/*
 * Super moshling slot whose look follows its egg model. Setup hides every egg image, then shows
 * one of four states: not-found with no egg model, the scaled moshling when hatched, otherwise the
 * uncleaned or the cleaned egg. Tapping the egg raises LoadBumbletronEvent with the visible egg's
 * transform when online, or an OffLineEvent carrying the callback from SetOnlineRetryCallback.
 * Getters hand the egg objects, egg holder and moshling image to other code.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class MoshlingCollectionSuperMoshlingView : MoshlingCollectionAbstractView
{
	[SerializeField]
	private Image _notFoundImage;

	[SerializeField]
	private Transform _eggsHolder;
	[SerializeField]
	private GameObject _uncleanedEgg;
	[SerializeField]
	private GameObject _cleanedEgg;
    [SerializeField]
    private Button _eggSilhouetteButton;
    [SerializeField]
    private Button _eggTappedButton;
	[SerializeField]
	private GameObject _offLineIcon;
	[SerializeField]
	private Image _uncleanedEggImg;
	[SerializeField]
	private Image _cleanedEggImg;
	/// <summary>
	/// Tint for both egg images while offline; the white default leaves them untinted.
	/// </summary>
	[SerializeField]
	private Color _offLineColor = Color.white;

	SuperMoshlingEggModel _eggModel;
	public const float SUPER_MOSHLING_SCALE = 1.3f;

	private Action _onOnlineRetry;

	public void Setup(MoshlingModel moshlingModel, SuperMoshlingEggModel eggModel, bool showObtained, MoshlingCollectionSetView setView, Dictionary<string, Sprite> moshlingsThumbnails, MoshlingLibrary moshlingLibrary, bool isFriendlyViews, MonstarModel monstarModel)
	{
        base.Setup(moshlingModel, showObtained, setView, moshlingsThumbnails, moshlingLibrary, isFriendlyViews, monstarModel);

		_eggModel = eggModel;

		HideEggs();

		if (_eggModel == null)
			ShowNoEgg();
		else if (_eggModel.isHatched)
			ShowMoshling();
		else if (!_eggModel.isCleaned)
			ShowUncleanedEgg();
		else
			ShowCleanedEgg();
	}

	public void SetOnlineRetryCallback(Action onOnlineRetry)
	{
		_onOnlineRetry = onOnlineRetry;
	}

	public void SetOffLineStatus(bool isOnline)
	{
		// Online restores white tints and hides the icon; offline marks the eggs only while an
		// unhatched egg exists, so hatched or egg-less slots keep their look.
		if(isOnline)
		{
			_offLineIcon.SetActive(false);
			_uncleanedEggImg.color = Color.white;
			_cleanedEggImg.color = Color.white;

		}else if(_eggModel != null && !_eggModel.isHatched)
		{
			_offLineIcon.SetActive(true);
			_uncleanedEggImg.color = _offLineColor;
			_cleanedEggImg.color = _offLineColor;

		}
	}

	public GameObject GetUncleanedEgg()
	{
		return _uncleanedEgg;
	}

	public GameObject GetCleanedEgg()
	{
		return _cleanedEgg;
	}

	public Image GetMoshling()
	{
		return _moshlingTarget;
	}

	public Transform GetEggHolder()
	{
		return _eggsHolder;
	}

	public void HideEggs()
	{
		// Leaves the moshling image alone, so a hatched moshling stays visible when the set view
		// hides eggs.
		_notFoundImage.gameObject.SetActive(false);
		_uncleanedEgg.gameObject.SetActive(false);
		_cleanedEgg.gameObject.SetActive(false);
	}
    
	protected override void SetupListeners()
    {
        _eggSilhouetteButton.onClick.AddListener(OnSilhouetteTapped);
        _eggTappedButton.onClick.AddListener(OnEggTapped);
        _moreInfoButton.onClick.AddListener(MoreInfoTapped);
    }
    
	private void ShowNoEgg()
	{
		_notFoundImage.gameObject.SetActive(true);
	}

	private void ShowUncleanedEgg()
	{
		_uncleanedEgg.gameObject.SetActive(true);
	}

	private void ShowCleanedEgg()
	{
		_cleanedEgg.gameObject.SetActive(true);
	}

	private void ShowMoshling()
	{
		_moshlingTarget.gameObject.SetActive(true);
		_moshlingTarget.transform.localScale = new Vector3(SUPER_MOSHLING_SCALE, SUPER_MOSHLING_SCALE, 1f);
	}

    private void OnSilhouetteTapped()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_collection_supermoshling", null, null, false, false, 5f, true));
    }

    private void OnEggTapped()
    {
        // Uses the cleaned egg only when the egg model says it is cleaned; with no egg model the
        // uncleaned transform is used.
        Transform eggTransform = _uncleanedEgg.transform;
        if(_eggModel != null && _eggModel.isCleaned)
        {
            eggTransform = _cleanedEgg.transform;
        }

        // Both the stored previous status and the current one must report online; otherwise the
        // retry callback fills both callback slots of the offline event.
        if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
		{
			Singleton<EventManager>.Instance.TriggerEvent(new LoadBumbletronEvent(_eggModel, eggTransform, _moshlingModel));
		}
		else
		{
			Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_zoo_sm", _onOnlineRetry, _onOnlineRetry));
		}
	}
    
	private void MoreInfoTapped()
	{
		Color setColour = _setView.GetSetColour();

		Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new ShowMoshlingInfoEvent(_moshlingModel, _hatched, setColour, false, _isFriendlyViews, _monstarModel));
    }
}
