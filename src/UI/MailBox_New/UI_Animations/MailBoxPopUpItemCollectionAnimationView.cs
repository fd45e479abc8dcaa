/*
 * Plays the effect for a collected mailbox gift. Items, and moshlings with no hatch id, fly as a
 * cloned image into a chest or zoo icon. A moshling id starts a full-screen hatch animation that
 * ends by loading the zoo. Setup must run whenever the popup opens, because it clears leftover
 * icon triggers, counters and flags. The two counters track how many images are still in flight
 * toward each icon.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MailBoxPopUpItemCollectionAnimationView : MonoBehaviour 
{
	[SerializeField] private SpecialHatchAnimation _hatchAnimation;

	[SerializeField] private GameObject _blackOverlay;
	[SerializeField] private GameObject _moshlingAnimation;

	[SerializeField] private RectTransform _itemCollectedContainer;
	[SerializeField] private Animator _iconsAnimator;
	[SerializeField] private RectTransform _zooIcon;
	[SerializeField] private RectTransform _chestIcon;

	[SerializeField] private AudioClip _collectSound;
	
	//Private variable.
	private int _collectingItemsAmount = 0;
	private int _collectingMoshlingsAmount = 0;
	private bool _isChestOpened = false;
	private bool _isZooOpened = false;
	private GameModel _gameModel;
	private MoshlingModel _moshlingModel;
	private System.Action<bool> _onClosePressed;

	public void Setup(GameModel gameModel, System.Action<bool> onClosePressed)
	{
		_gameModel = gameModel;
		_onClosePressed = onClosePressed;

		//Reset stuffs :D
		_iconsAnimator.ResetTrigger("ShowZooIcon");
		_iconsAnimator.ResetTrigger("ShowChestIcon");
		_iconsAnimator.ResetTrigger("HideZooIcon");
		_iconsAnimator.ResetTrigger("HideChestIcon");
		_collectingItemsAmount = 0;
		_collectingMoshlingsAmount = 0;
		_isChestOpened = false;
		_isZooOpened = false;
		_blackOverlay.gameObject.SetActive(false);
		_moshlingAnimation.gameObject.SetActive(false);
	}

	public void CollectItemAnimation(Image itemImage, bool isMoshling, int moshlingId = -1)
	{
		// Any id other than -1 takes the hatch path, which changes neither counter nor any icon.
		if (moshlingId == -1)
		{
			if (isMoshling)
			{
				_collectingMoshlingsAmount++;
			}
			else
			{
				_collectingItemsAmount++;
			}

			ActivateIcons(isMoshling);
			StartCoroutine(FlyItemToIcon(itemImage, isMoshling));
		}
		else
		{
			//Launch moshling hatch animation.
			StartCoroutine(ShowMoshlingAnimationWithDelay(moshlingId));
		}
	}
	
	private IEnumerator FlyItemToIcon(Image itemImage, bool isMoshling)
	{
		Vector3 target;
		if(isMoshling)
		{
			target = _zooIcon.localPosition;
		}
		else
		{
			target = _chestIcon.localPosition;
		}

		// The clone keeps its world position under the container, so it starts where the tile's
		// image was.
		RectTransform item = Instantiate(itemImage, _itemCollectedContainer.transform, true).GetComponent<RectTransform>();

		yield return new WaitForSeconds(0.1f);
		// Each axis scales to 1.8 over 0.7 s and then yoyos back, finishing at 1.4 s together with
		// the jump.
		item.DOScaleX(1.8f, 0.7f).SetLoops(2, LoopType.Yoyo);
		item.DOScaleY(1.8f, 0.7f).SetLoops(2, LoopType.Yoyo);
		item.DOLocalJump(target, 100f, 1, 1.4f).OnComplete(()=> 
		{
			Destroy(item.gameObject);
			// The counter is lowered before DeActivateIcons runs, so the last image to land sees
			// zero and triggers the hide.
			if(isMoshling)
			{
				_collectingMoshlingsAmount--;
			}
			else
			{
				_collectingItemsAmount--;
			}
			DeActivateIcons();
		});

		//Play collect sound.
		EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _collectSound));
	}

	private void ActivateIcons(bool isMoshling)
	{
		// The opened flags let only the first item of each kind fire the show trigger.
		if(!_isZooOpened & isMoshling)
		{
			_isZooOpened = true;
			_iconsAnimator.SetTrigger("ShowZooIcon");
		}
		
		if (!_isChestOpened && !isMoshling)
		{
			_isChestOpened = true;
			_iconsAnimator.SetTrigger("ShowChestIcon");
		}
	}

	private void DeActivateIcons()
	{
		if (_isZooOpened && _collectingMoshlingsAmount == 0)
		{
			_iconsAnimator.SetTrigger("HideZooIcon");
		}

		if ( _chestIcon && _collectingItemsAmount == 0)
		{
			_iconsAnimator.SetTrigger("HideChestIcon");
		}
	}

	private void OnChestIconHidden()
	{
		_isChestOpened = false;
	}

	private void OnZooIconHidden()
	{
		_isZooOpened = false;
	}

	private IEnumerator ShowMoshlingAnimationWithDelay(int moshlingId)
	{
		yield return new WaitForSeconds(0.25f);
		ShowMoshlingAnimation(moshlingId);
	}

	private void ShowMoshlingAnimation(int moshlingId)
	{
		Debug.Log("[MailBoxPopUpItemCollectionAnimationView] ShowMoshlingAnimation " + moshlingId);
		_blackOverlay.gameObject.SetActive(true);
		_moshlingModel = _gameModel.MoshlingLibrary.GetMoshlingModel(moshlingId);

		// The bundle loads through a callback, and the reveal continues in OnMoshlingBunldeLoaded
		// while the black overlay is already showing.
		AssetBundleManager.Instance.LoadIndividualBundle(AssetBundleType.MOSHLING, _moshlingModel.moshlingInfo.filename, OnMoshlingBunldeLoaded);
	}

	private void OnMoshlingBunldeLoaded()
	{
		Debug.Log("[MailBoxPopUpItemCollectionAnimationView] OnMoshlingBunldeLoaded");
		EventManager.Instance.TriggerEvent(new ChangeMusicVolumeEvent(0.01f, 0.5f));
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
        EventManager.Instance.TriggerEvent(new StopMapSfxEvent());
		
		_moshlingAnimation.gameObject.SetActive(true);
		_hatchAnimation.Setup(_gameModel, _gameModel.ItemLibrary, _moshlingModel, 0.035f, GotoZoo, null, null, true);
		_hatchAnimation.gameObject.SetActive(true);

		// The moshling view is loaded hidden and handed to the hatch animation before StartReveal,
		// so the hatch animation controls when it appears.
		MoshlingView mView = MoshlingLoader.Load(_moshlingModel.moshlingInfo.filename, _hatchAnimation.GetMoshlingContainer());
		mView.gameObject.SetActive(false);
		_hatchAnimation.SetPreloadMoshling(mView);
		_hatchAnimation.StartReveal();
	}

	private void GotoZoo()
	{
		Debug.Log("[MailBoxPopUpItemCollectionAnimationView] GotoZoo");
		// Passes the active scene's name when loading the MoshlingCollection area, then invokes
		// the close callback with true.
		EventManager.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshlingCollection", new object[] { null, SceneManager.GetActiveScene().name })); 
		_onClosePressed.Invoke(true);
	}
}
