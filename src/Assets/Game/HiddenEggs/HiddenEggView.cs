/*
 * Shows one hidden egg at the serialized spot and handles tapping it. Setup keeps the view only
 * when the model holds an egg for that spot and the game is online, and otherwise destroys it;
 * InitEgg then loads the egg and makes it clickable. Update polls for a release over the egg while
 * the model's shared lock is open. A tap locks it, plays the tap trigger, waits, then shows the
 * found bar, whose callback collects the egg through the model.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class HiddenEggView : MonoBehaviour
{
	const float EGG_OFFSET_Y = 1.54f;
	
	[SerializeField]
	HiddenEggSpot _eggSpot = HiddenEggSpot.MAP_SPOT_1;

	[SerializeField] 
	Animator _animator = null;

	[SerializeField] 
	GameObject _eggContainer = null;
	
	[SerializeField] 
	GameObject _shadow = null;
	
	HiddenEggsModel _hiddenEggsModel;

   	bool _eggClickable;

	GameObject _eggInstance;
	
	Canvas _canvas;
	
	public void Setup(HiddenEggsModel hiddenEggsModel, Canvas canvas)
	{
		Debug.Log("[HiddenEggView] Setup");
		_canvas = canvas;
		// When the spot has no egg today or the game is offline, the object is destroyed and
		// _hiddenEggsModel is left unset.
		if (hiddenEggsModel.DoEggSpotHaveHiddenEgg(_eggSpot) && OffLineController.isOnline)
		{
			_hiddenEggsModel = hiddenEggsModel;
			InitEgg();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	private void InitEgg()
	{
		Debug.LogWarning("[HiddenEggView] InitEgg");
		EggLoader eggLoader = new EggLoader();
		_eggInstance = eggLoader.LoadEggInstance(_eggContainer.transform);
		_eggInstance.transform.SetLocalY(EGG_OFFSET_Y);
		_shadow.gameObject.SetActive(true);
		_eggClickable = true;
	}

	void Update()
	{
		// The lock lives on the shared model, so once any egg is tapped, every view using that
		// model stops polling until the lock is cleared.
		if (_eggClickable && !_hiddenEggsModel.IsEggCollectionLocked())
		{
			OnMouseClicked();
		}
	}
	
	void OnMouseClicked()
	{
		if (Input.GetMouseButtonUp(0) && AppUtils.IsPositionOverTarget(Input.mousePosition, _eggContainer))
		{
			_eggClickable = false;
			_hiddenEggsModel.LockEggCollection();
			_animator.SetTrigger("tap");
			// OnEggClick runs 0.35 seconds after the tap trigger, so the animation can show before
			// the egg container is hidden.
			StartCoroutine(EggClickDelay());
		 }
	}

	IEnumerator EggClickDelay()
	{
		yield return new WaitForSeconds(0.35f);
		OnEggClick();
	}
	
	void OnEggClick()
	{	
		_eggContainer.gameObject.SetActive(false);
		_shadow.gameObject.SetActive(false);
		AudioClip spawnSound = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_base", "sfxRoxAppear");
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, spawnSound));

		EggsFoundBar eggFoundBar = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.SCENES, "shared_eggcontroller", "EggsFoundBar")).GetComponent<EggsFoundBar>();
		eggFoundBar.Setup(_hiddenEggsModel, _canvas);
		
		eggFoundBar.ShowEggCollected(() =>
		{
			// The count is read before this egg is collected: with 4 eggs per day, 3 already found
			// means this is the last egg, and collection then waits for the award event's
			// callback.
			if(_hiddenEggsModel.HiddenEggsFoundAmount ==  _hiddenEggsModel.HIDDEN_EGGS_PER_DAY - 1)
			{
				Singleton<EventManager>.Instance.TriggerEvent(new AwardMonstarEvent(75,"FindingAllFourEggs",()=>
				{
					CollectHiddenEgg();
					Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_monstars_egg_hunt_completed",null, null, false, false, 5f));
					Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.HiddenEggDailySetCollected, new Dictionary<string, object>()));
				}));
			}
			else
			{
				CollectHiddenEgg();
			}
			
			Destroy(eggFoundBar.gameObject);
		
		});
	}

	void CollectHiddenEgg()
	{
		// Integer Random.Range excludes the upper bound, so any of the six names can be picked;
		// the chosen name is the sound asset key.
		string exclamation = _exclamations[UnityEngine.Random.Range(0, _exclamations.Length)];
		AudioClip voice = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES, "shared_miscellaneous", exclamation);
		Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.VOICE_OVER, voice));
		_hiddenEggsModel.CollectHiddenEgg(_eggSpot, _eggInstance);
	}

	private string[] _exclamations = 
	{
		"Aha!",
		"Bless my gooseberries!",
		"By the whiskers of Snufflepeeps",
		"Goopendous!",
		"Hooray",
		"Ooooh"
	};
}
