/*
 * Fills a moshling info panel from a model and sets it up for one of four cases: unhatched, owned
 * and hatched, adopted friendly, or a friend's moshling, each with its own stats and buttons.
 * Setup must run first, since it caches the models and flags that the later handlers read. For a
 * friend's moshling it fetches preview data from the cloud. A visit press then fetches the full
 * visiting data and resumes through a stored continuation. Reset runs on close and before leaving
 * for another area, clearing listeners and the loaded view. Closing only deactivates the panel, so
 * the same instance can be set up again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoshlingCollectionInfoPopup : MonoBehaviour
{
	[SerializeField] private GameObject _loadingSpinnerBlocker;

	[Header("General")] [SerializeField] private Image _background;
	[SerializeField] private GameObject _decorations;
	[SerializeField] private GameObject _unhatchedSection;
	[SerializeField] private GameObject _scrollSection;
	[SerializeField] private Button _closeButton;

	[Header("Moshling")] [SerializeField] private Text _nameLabel;
	[SerializeField] private Text _speciesLabel;
	[SerializeField] private Transform _moshlingHolder;
	[SerializeField] private Image _lockedMoshlingImage;
	[SerializeField] private GameObject _loadingSpinner;

	[Header("Set to Favourite Moshling")] [SerializeField] private Sprite _favouriteImage;
	[SerializeField] private Sprite _unfavouriteImage;
	[SerializeField] private Button _favouriteButton;
	[SerializeField] private ChangeFavouritePromptView _changeFavouritePopUpView;

	[Header("Friendlies Button")] [SerializeField]
	private FriendliesZooButton _visitHomeButton;

	[SerializeField] private FriendliesZooButton _visitZooButton;
	[SerializeField] private FriendliesZooButton _sendGiftButton;
	[SerializeField] private FriendliesZooButton _removeFriendButton;
	[SerializeField] private RemoveFriendPromptView _removeFriendPromptView;

	[Header("Stats")] [SerializeField] private GameObject _statsContainer;
	[SerializeField] private GameObject _moshlingNumber;
	[SerializeField] private Text _moshlingNumberText;
	[SerializeField] private GameObject _moshlingCollected;
	[SerializeField] private Text _moshlingCollectedText;
	[SerializeField] private InfoPopupMonstarsStat _monstarStat;
	[SerializeField] private GameObject _arcadeRating;
	[SerializeField] private GameObject _moshlingKept;
	[SerializeField] private Text _moshlingKeptText;
	[SerializeField] private GameObject _moshlingGift;

	[Header("Infos")] [SerializeField] private MoshlingCollectionInfoPopupSection _code;
	[SerializeField] private MoshlingCollectionInfoPopupSection _likes;
	[SerializeField] private MoshlingCollectionInfoPopupSection _dislikes;

	private MoshlingModel _moshlingModel;
	private MoshlingInfo _moshlingInfo;
	private MoshlingView _moshlingView;

	/// <summary>
	/// True when a 3D view was requested rather than a thumbnail; Reset only destroys _moshlingView
	/// in that case.
	/// </summary>
	private bool _animating;
	private bool _isFriendlies;
	private bool _isAdoptedMoshling;
	private GameModel _gameModel;
	private MoshlingLibrary _moshlingLibrary;
	private Action _onFavouriteChanged;
	/// <summary>
	/// Preview result from the cloud; it is attached to the full visiting data once that arrives,
	/// and cleared on either failure.
	/// </summary>
	private VisitingPreviewDataCloudResult _visitingPreviewDataCloudResult;
	/// <summary>
	/// Full visiting data, cached so a second visit press skips the cloud request.
	/// </summary>
	private VisitingDataCloudResult _visitingDataCloudResult;
	/// <summary>
	/// Continuation chosen by the visit button that started a fetch; it runs once the data arrives.
	/// </summary>
	private Action _onVisitButton;
	private bool _isOffline;
	private Action _onOnlineRetry;

	public void Setup(GameModel gameModel, MoshlingModel moshlingModel, bool hatched, Color color, bool showFriendCount, Action onFavouriteChanged, MoshlingLibrary moshlingLibrary, bool isAdoptedMoshling, bool isFriendlies, MonstarModel monstarModel, Action onOnlineRetry)
	{
		_onOnlineRetry = onOnlineRetry;
		// Treated as offline if either the previous or the current online status is false.
		_isOffline = !OffLineController.previousIsOnlineStatus || !OffLineController.isOnline;
		_isFriendlies = isFriendlies;
		_isAdoptedMoshling = isAdoptedMoshling;
		_gameModel = gameModel;
		_moshlingLibrary = moshlingLibrary;
		_moshlingModel = moshlingModel;
		_moshlingInfo = moshlingModel.moshlingInfo;
		_onFavouriteChanged = onFavouriteChanged;
		// Cloud results are cleared because the panel instance is reused after close.
		_visitingPreviewDataCloudResult = null;
		_visitingDataCloudResult = null;

		_background.color = color;
		
		// Paired with RemoveReceiver in Reset, so the device back button closes this panel only
		// while it is set up.
		BackButtonManager.Instance.AddReceiver(OnClosePressed);
		_loadingSpinner.SetActive(false);
		_loadingSpinnerBlocker.SetActive(false);


		// Social buttons start hidden on each setup; only the branches below turn them back on.
		HideSocialButtons();
		
		string type = "";
		if (!hatched)
		{
			SetupUnhatchedView();
			ShowFavoriteButton(false);
			
			_nameLabel.text = "?";
			LoadMoshlingSilhouette();
			type = "UnHatched";
			
		}
		else
		{
			SetupHatchedView();
			LoadMoshlingAnimation();
			SetNameLabels();
			ShowCode();
			SetLikesInfo();
			SetDislikesInfo();
			
			type = "hatched";
			if (!isFriendlies)
			{
				ShowFavoriteButton(true);
				ShowMoshlingNumber();
				ShowMoshlingKept();

				if (IsMoshlingGiftable())
				{
					EnableSendGiftButton();
				}
			}
			else
			{
				if (isAdoptedMoshling)
				{
					type = "adoptedMoshling";
					ShowFavoriteButton(true);
					if (!_moshlingLibrary.IsVisiting)
					{
						ShowMoshlingCollected(_moshlingLibrary.GetMoshlingsObtainedAmount());	
					}
					
					ShowMonstarRating(monstarModel);
				}
				else
				{
					type = "friendMoshling";
					ShowFavoriteButton(false);
					EnableRemoveFriendButton();

					ShowSocialButtons();
				}
			}
		}
		
		Singleton<EventManager>.Instance.TriggerEvent(new AnalyticViewEvent("moshling_info_popup"));
		// The type value is UnHatched, hatched, adoptedMoshling or friendMoshling, as chosen by
		// the branches above.
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupOpen,new Dictionary<string, object>{{"type",type}}));
		
		_closeButton.onClick.AddListener(OnClosePressed);
	}

	/// <summary>
	/// A copy can be gifted only outside visiting, when more than one is owned and not every copy
	/// is placed in a room. For example, 3 owned with 2 in rooms is giftable, but 3 owned with 3 in
	/// rooms is not.
	/// </summary>
	private bool IsMoshlingGiftable()
	{
		var moshlingCount = _moshlingLibrary.GetMoshlingCount(_moshlingInfo.moshlingID);
		if (moshlingCount > 1 && !_moshlingLibrary.IsVisiting)
		{
			var moshlingAmountInRooms = _gameModel.TreehouseModel.GetMoshlingAmountInAllRooms(_moshlingInfo.moshlingID);
			if (moshlingCount > moshlingAmountInRooms)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsAdoptedMoshling()
	{
		return _isAdoptedMoshling;
	}
	
	private void HideSocialButtons()
	{
		_visitHomeButton.Show(false);
		_visitZooButton.Show(false);
		_sendGiftButton.Show(false);
		_removeFriendButton.Show(false);
	}

	/// <summary>
	/// Hidden when not requested or while visiting; otherwise its sprite shows whether this
	/// moshling is the current favourite.
	/// </summary>
	private void ShowFavoriteButton(bool value)
	{
		if (!value)
		{
			_favouriteButton.gameObject.SetActive(false);
			return;
		}

		if (_moshlingLibrary.IsVisiting)
		{
			_favouriteButton.gameObject.SetActive(false);
			return;
		}
		
		_favouriteButton.gameObject.SetActive(true);
		_favouriteButton.onClick.AddListener(OnFavouritePressed);
		_favouriteButton.image.sprite = IsFavouriteMoshling() ? _favouriteImage : _unfavouriteImage;
	}

	private void SetupUnhatchedView()
	{
		_decorations.SetActive(false);
		_scrollSection.SetActive(false);
		_unhatchedSection.SetActive(true);
	}

	/// <summary>
	/// Unhatched moshlings show only a thumbnail, so _animating stays false and Reset has no view
	/// to destroy.
	/// </summary>
	private void LoadMoshlingSilhouette()
	{
		_lockedMoshlingImage.gameObject.SetActive(true);
		MoshlingLoader.LoadThumbnail(_moshlingInfo, _lockedMoshlingImage);
		_animating = false;
	}

	private void SetupHatchedView()
	{
		_decorations.SetActive(true);
		_scrollSection.SetActive(true);
		_unhatchedSection.SetActive(false);

		HideAllStats();

		_statsContainer.SetActive(true);
	}

	private void HideAllStats()
	{
		_moshlingCollected.SetActive(false);
		_moshlingNumber.SetActive(false);
		_monstarStat.Show(false);
		_arcadeRating.SetActive(false);
		_moshlingKept.SetActive(false);
		_moshlingGift.SetActive(false);
	}

	private void LoadMoshlingAnimation()
	{
		_loadingSpinner.SetActive(true);

		_lockedMoshlingImage.gameObject.SetActive(false);
		// The requested info is captured so the callback can tell whether the panel was closed or
		// set up with another moshling before loading finished; in that case the late view is
		// destroyed instead of shown.
		var requestedInfo = _moshlingInfo;
		MoshlingLoader.LoadAsynch(_moshlingInfo, _moshlingHolder, .6f, moshlingView =>
		{
			if (gameObject.activeInHierarchy && _moshlingInfo == requestedInfo)
			{
				_moshlingView = moshlingView;
				_loadingSpinner.SetActive(false);
				_moshlingView.SetLayer(-2, "UI-PopUp");
			}
			else if (moshlingView != null)
			{
				Destroy(moshlingView.gameObject);
			}
		});
		
		_animating = true;
	}

	private void SetNameLabels()
	{
		_nameLabel.text = _moshlingInfo.moshlingName.ToUpper();
		_speciesLabel.text = _moshlingInfo.species.ToUpper();
	}

	private void SetLikesInfo()
	{
		if (!string.IsNullOrEmpty(_moshlingInfo.likes))
		{
			_likes.Show(true);

			_likes.SetHeaderText(LocalizationManager.GetText("ui_moshling_likes"));
			_likes.SetDetailsLabelText(_moshlingInfo.likes);
		}
		else
		{
			_likes.Show(false);
		}
	}

	private void SetDislikesInfo()
	{
		if (!string.IsNullOrEmpty(_moshlingInfo.dislikes))
		{
			_dislikes.Show(true);

			_dislikes.SetHeaderText(LocalizationManager.GetText("ui_moshling_dislikes"));
			_dislikes.SetDetailsLabelText(_moshlingInfo.dislikes);
		}
		else
		{
			_dislikes.Show(false);
		}
	}

	private void ShowCode()
	{
		if (_moshlingInfo.awardedFromCode && !string.IsNullOrEmpty(_moshlingInfo.code))
		{
			_code.Show(true);
			_code.SetCodeDetails(_moshlingInfo.code);
		}
		else
		{
			_code.Show(false);
		}
	}

	private void ShowMoshlingNumber()
	{
		_moshlingNumber.SetActive(true);
		// For example, ID 12 is shown as #12.
		_moshlingNumberText.text = "#" + _moshlingInfo.moshlingID;
	}

	private void ShowMoshlingKept()
	{
		_moshlingKept.SetActive(true);
		_moshlingKeptText.text = _moshlingLibrary.GetMoshlingCount(_moshlingInfo.moshlingID).ToString();
	}

	private void ShowMoshlingCollected(int amount)
	{
		_moshlingCollected.SetActive(true);
		_moshlingCollectedText.text = amount.ToString();
	}

	/// <summary>
	/// A null model leaves the stat hidden.
	/// </summary>
	private void ShowMonstarRating(MonstarModel monstarModel)
	{
		if (monstarModel != null)
		{
			_monstarStat.Setup(monstarModel);
			_monstarStat.Show(true);
		}
	}
	
	private void ShowSocialButtons()
	{
		if (!_moshlingLibrary.IsVisiting)
		{
			Debug.Log("[MoshlingCollectionInfoPopup] ShowSocialButtons : " + _moshlingInfo.code);
			GetFriendPreviewData();
		}	
	}

	/// <summary>
	/// Online, the preview request decides whether the buttons appear; offline, they are shown at
	/// once in offline mode with no request.
	/// </summary>
	private void GetFriendPreviewData()
	{
		if (!_isOffline)
		{
			FirebaseUtil.VisitingController.LoadVisitingPreviewDataFromCloud(_moshlingInfo.code, OnVisitingPreviewDataReceived, OnVisitingPreviewDataFailed);
		}else
		{
			SetupSocialButtons();
		}
	}

	/// <summary>
	/// A null result leaves the social buttons hidden, and a TotalMoshlings of -1 skips the
	/// collected stat.
	/// </summary>
	private void OnVisitingPreviewDataReceived(VisitingPreviewDataCloudResult visitingPreviewDataCloudResult)
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnVisitingPreviewDataReceived");
		_visitingPreviewDataCloudResult = visitingPreviewDataCloudResult;
		if (_visitingPreviewDataCloudResult != null)
		{
			if (_visitingPreviewDataCloudResult.MonstarModel != null)
			{
				ShowMonstarRating(_visitingPreviewDataCloudResult.MonstarModel);
			}

			if (_visitingPreviewDataCloudResult.TotalMoshlings != -1)
			{
				ShowMoshlingCollected(_visitingPreviewDataCloudResult.TotalMoshlings);
			}
			SetupSocialButtons();
		}
	}

	/// <summary>
	/// The social buttons stay hidden, as Setup left them.
	/// </summary>
	private void OnVisitingPreviewDataFailed(string error)
	{
		Debug.Log("[MoshlingCollectionInfoPopup]  OnVisitingPreviewDataFailed "+error);
		_visitingPreviewDataCloudResult = null;
	}
	
	private void SetupSocialButtons()
	{
		EnableVisitHomeButton();
		EnableVisitZooButton();
		EnableSendGiftButton();
	}

	private void EnableVisitHomeButton()
	{
		_visitHomeButton.Show(true);
		_visitHomeButton.SetOffLineMode(_isOffline);
		_visitHomeButton.button.onClick.AddListener(OnVisitHomePressed);
	}
	
	private void EnableVisitZooButton()
	{
		_visitZooButton.Show(true);
		_visitZooButton.SetOffLineMode(_isOffline);
		_visitZooButton.button.onClick.AddListener(OnVisitZooPressed);
	}
	
	/// <summary>
	/// Offline, this shows the offline prompt. With cached visiting data the visit starts at once;
	/// otherwise a blocker covers the panel while the data loads, and GoVisitTreehouse runs from
	/// OnVisitingDataReceived.
	/// </summary>
	private void OnVisitHomePressed()
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnVisitHomePressed");
		if (_isOffline)
		{
			ShowOffLinePopUp();
			return;
		}
		
		if (_visitingDataCloudResult != null)
		{
			GoVisitTreehouse();	
		}
		else
		{
			_loadingSpinnerBlocker.SetActive(true);
			_onVisitButton = GoVisitTreehouse;
			GetFriendVisitingData();
		}
	}

	/// <summary>
	/// Same flow as OnVisitHomePressed, but it resumes with GoVisitZoo.
	/// </summary>
	private void OnVisitZooPressed()
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnVisitZooPressed");
		if (_isOffline)
		{
			ShowOffLinePopUp();
			return;
		}
		
		if (_visitingDataCloudResult != null)
		{
			GoVisitZoo();	
		}
		else
		{
			_loadingSpinnerBlocker.SetActive(true);
			_onVisitButton = GoVisitZoo;
			GetFriendVisitingData();
		}
	}

	/// <summary>
	/// Reset runs before the area load so listeners and the moshling view are cleared first; the
	/// visiting data is the only load argument.
	/// </summary>
	private void GoVisitTreehouse()
	{
		Reset();
		Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Treehouse",new object[]{_visitingDataCloudResult}));
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupVisitHome));
	}

	private void GoVisitZoo()
	{
		Reset();
		// The visiting data goes in the third argument slot, after two nulls.
		Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("MoshlingCollection", new object[] {null, null, _visitingDataCloudResult}));
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupVisitZoo));
	}

	private void GetFriendVisitingData()
	{
		FirebaseUtil.VisitingController.LoadVisitingDataFromCloud(_moshlingInfo.code, OnVisitingDataReceived, OnVisitingDataFailed);
	}

	/// <summary>
	/// The blocker is lowered whatever the result, and a null result ends the flow with no visit.
	/// The preview data, possibly null, is attached before the stored continuation runs.
	/// </summary>
	private void OnVisitingDataReceived(VisitingDataCloudResult visitingDataCloudResult)
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnVisitingDataReceived");
		_loadingSpinnerBlocker.SetActive(false);
		_visitingDataCloudResult = visitingDataCloudResult;
		if (_visitingDataCloudResult != null)
		{
			_visitingDataCloudResult.SetVisitingPreviewData(_visitingPreviewDataCloudResult);
			_onVisitButton();
		}
	}

	/// <summary>
	/// Both visit buttons are hidden, so the fetch cannot be started again from this setup.
	/// </summary>
	private void OnVisitingDataFailed(string error)
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnVisitingDataFailed "+error);
		_visitingPreviewDataCloudResult = null;
		
		_visitHomeButton.Show(false);
		_visitZooButton.Show(false);
		_loadingSpinnerBlocker.SetActive(false);
	}

	private void EnableRemoveFriendButton()
	{
		// Shown only outside visiting and for any ID other than 1000.
		if (!_moshlingLibrary.IsVisiting && _moshlingInfo.moshlingID != 1000)
		{
			_removeFriendButton.Show(true);
			_removeFriendButton.button.onClick.AddListener(OnRemoveFriendPressed);
		}
	}

	/// <summary>
	/// Removal waits for confirmation in the prompt view.
	/// </summary>
	private void OnRemoveFriendPressed()
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnRemoveFriendPressed");
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupRemoveFriend));
		_removeFriendPromptView.SetupAndShow(OnRemoveFriendConfirmed);
	}

	private void OnRemoveFriendConfirmed()
	{
		Debug.Log("[MoshlingCollectionInfoPopup] OnRemoveFriendConfirmed");
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupRemoveFriendConfirmed));
		_moshlingLibrary.RemoveFriendyMoshling(_moshlingModel, _gameModel);
	}

	/// <summary>
	/// Used for both owned and friend moshlings; the label key differs between the two.
	/// </summary>
	private void EnableSendGiftButton()
	{
		if (!_isFriendlies)
		{
			_sendGiftButton.SetKey("ui_moshling_collection_send_as_gift");
		}
		else
		{
			_sendGiftButton.SetKey("ui_moshling_collection_send_gift");
		}

		_sendGiftButton.Show(true);
		_sendGiftButton.SetOffLineMode(_isOffline);
		_sendGiftButton.button.onClick.AddListener(OnSendGiftPressed);
	}

	private void OnSendGiftPressed()
	{
		// Online status is checked again at press time instead of using the cached _isOffline.
		if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
		{
			Debug.Log("[MoshlingCollectionInfoPopup] OnSendGiftPressed");
			Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.MoshlingInfoPopupSendGift));
			Reset();
			string context = "";
			if (!_isFriendlies)
			{
				// Owned moshlings use the context item#8#<id>, so ID 42 gives item#8#42; friend
				// moshlings use friend# followed by the code.
				const int itemType = 8;
				context = "item#" + itemType + "#" + _moshlingModel.moshlingInfo.moshlingID;
			}
			else
			{
				//Friendly Moshling Context for friend
				context = "friend#" + _moshlingModel.moshlingInfo.code;
			}
			// Treehouse is loaded with a null first argument, then MoshlingCollection,
			// GiftRoomView and the context string.
			Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Treehouse",
				new object[] {null, "MoshlingCollection", "GiftRoomView", context}));
		}
		else
		{
			ShowOffLinePopUp();
		}
	}

	private void ShowOffLinePopUp()
	{
		// The same retry callback is passed for both prompt actions.
		Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_zoo_friend",_onOnlineRetry, _onOnlineRetry));
	}
	
	/// <summary>
	/// The panel is deactivated, not destroyed, so Setup can fill it again.
	/// </summary>
	public void OnClosePressed()
	{
		Reset();
		gameObject.SetActive(false);
	}
	
	private void RemoveButtonListeners()
	{
		_visitHomeButton.button.onClick.RemoveAllListeners();
		_visitZooButton.button.onClick.RemoveAllListeners();
		_sendGiftButton.button.onClick.RemoveAllListeners();
		_removeFriendButton.button.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Nulling _moshlingInfo also makes any pending animation callback discard its view. On the
	/// close and favourite buttons, only the listeners this class added are removed.
	/// </summary>
	private void Reset()
	{
		BackButtonManager.Instance.RemoveReceiver(OnClosePressed);
		RemoveButtonListeners();
		_closeButton.onClick.RemoveListener(OnClosePressed);
		_favouriteButton.onClick.RemoveListener(OnFavouritePressed);
		_moshlingInfo = null;

		if (_animating && _moshlingView != null)
		{
			Destroy(_moshlingView.gameObject);
			_moshlingView = null;
		}

		// Runs after the view is destroyed, so assets it no longer references can be unloaded.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Tapping the current favourite does nothing; otherwise the prompt decides.
	/// </summary>
	private void OnFavouritePressed()
	{
		if (!IsFavouriteMoshling())
		{
			_changeFavouritePopUpView.SetupAndShow(_moshlingLibrary, _moshlingInfo, OnFavouritePopUpDismissed);
		}
	}

	/// <summary>
	/// A declined prompt leaves both the sprite and the callback untouched.
	/// </summary>
	private void OnFavouritePopUpDismissed(bool favourited)
	{
		if (favourited)
		{
			_favouriteButton.image.sprite = _favouriteImage;
			_onFavouriteChanged();
		}
	}

	/// <summary>
	/// Compares IDs with the library's current favourite.
	/// </summary>
	private bool IsFavouriteMoshling()
	{
		return _moshlingLibrary.favouriteMoshling.moshlingInfo.moshlingID == _moshlingInfo.moshlingID;
	}
}
