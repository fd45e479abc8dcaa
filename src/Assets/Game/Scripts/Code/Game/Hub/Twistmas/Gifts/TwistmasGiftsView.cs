/*
 * Drives two holiday gifts, a non-member potion gift and a member moshling gift. Init stores the
 * model. Setup, run each time the hall is enabled, reads online status, tints the gifts and
 * toggles offline icons, decides whether opening is allowed by comparing server date with a fixed
 * date, reads collected flags from persistence and shows each uncollected gift with a click
 * listener. A click either awards through the matching controller and persists both flags as a
 * comma-joined string, raises a come-back-later tutorial, or raises an offline event whose retry
 * clears listeners and reruns Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Globalization;

public class TwistmasGiftsView : MonoBehaviour
{
	/// <summary>
	/// Parsed with the invariant culture, so the string is read month first.
	/// </summary>
	private const string GIFT_OPEN_ALLOWED_DATE = "12/25/2018";

	[SerializeField] private SpriteRenderer _memberGiftImg = null;
	[SerializeField] private SpriteRenderer _nonMemberGiftOffLineImg1 = null;
	[SerializeField] private SpriteRenderer _nonMemberGiftOffLineImg2 = null;
	[SerializeField] private Color _offLineColor = Color.white;

	[SerializeField] private GameObject _memberGiftOffLineIcon = null;
	[SerializeField] private GameObject _nonMemberGiftOffLineIcon = null;

	[SerializeField] private Button _memberGift = null;
	[SerializeField] private Button _nonMemberGift = null;

	[SerializeField] private PotionsGiftAwardController _potionsGiftAwardController = null;
	[SerializeField] private MoshlingGiftAwardController _moshlingGiftAwardController = null;

	private GameModel _gameModel = null;
	/// <summary>
	/// Stays false while offline, whatever the date.
	/// </summary>
	private bool _canPlayerOpenGifts = false;
	private bool _hasCollectedNonMemberGift = false;
	private bool _hasCollectedMemberGift = false;
	private bool _isOnline = false;

	public void Init(GameModel gameModel)
	{
		_gameModel = gameModel;
	}

	public void Setup()
	{
		// Captured once per Setup; click handlers use this snapshot, not the live status.
		_isOnline = OffLineController.isOnline;

		if (_isOnline) {
			SetOffLineStatus(true);
			_canPlayerOpenGifts = CheckIfPlayerCanOpenGifts();
		} else {
			SetOffLineStatus(false);
			_canPlayerOpenGifts = false;
		}

		Debug.Log("[TwistmasGiftsView] _canPlayerOpenGifts : " + _canPlayerOpenGifts);
		ParseTwistmasGiftStatus();
		ShowNonMemberGift(!_hasCollectedNonMemberGift);
		ShowMemberGift(!_hasCollectedMemberGift);
	}

	private void OnReturnOnlineRetry()
	{
		Debug.LogWarning("[TwistmasGiftsView] OnReturnOnlineRetry");
		// Setup adds listeners again, so without this removal each retry would stack another
		// listener on each visible gift.
		OnDestroy();
		Setup();
	}
		
	/// <summary>
	/// The parameter name is inverted relative to the tint: true restores white and hides the
	/// offline icons, false applies the offline color and shows them.
	/// </summary>
	private void SetOffLineStatus(bool isOnline)
	{
		Debug.Log("[TwistmasGiftsView] SetOffLineStatus");
		if (!isOnline) {
			_memberGiftImg.color = _offLineColor;
			_nonMemberGiftOffLineImg1.color = _offLineColor;
			_nonMemberGiftOffLineImg2.color = _offLineColor;
			_memberGiftOffLineIcon.SetActive(true);
			_nonMemberGiftOffLineIcon.SetActive(true);
		} else {
			_memberGiftImg.color = Color.white;
			_nonMemberGiftOffLineImg1.color = Color.white;
			_nonMemberGiftOffLineImg2.color = Color.white;
			_memberGiftOffLineIcon.SetActive(false);
			_nonMemberGiftOffLineIcon.SetActive(false);
		}
	}

	private bool CheckIfPlayerCanOpenGifts()
	{
		DateTime giftOpenAllowedDate = DateTime.Parse(GIFT_OPEN_ALLOWED_DATE, CultureInfo.InvariantCulture);
		Debug.LogWarning("[TwistmasGiftsView] giftOpenAllowedDate : " + giftOpenAllowedDate);

		// Only the date parts are compared: server time late on the day before gives false, and
		// any time on the target day gives true.
		return DateTimeController.ServerTime.Date >= giftOpenAllowedDate.Date;
	}

	private void ParseTwistmasGiftStatus()
	{
		// The value has the form "nonMember,member", for example "True,False" means the potion
		// gift was collected and the moshling gift was not; an empty or missing value means
		// neither.
		string giftGiftsEntries = PersistanceSystem.GetValueFor(PersistanceKey.TWISTMAS_GIFTS);

		if (!string.IsNullOrEmpty(giftGiftsEntries)) {
			string[] giftEntry = giftGiftsEntries.Split(',');
			// bool.Parse accepts the "True"/"False" text that SerializeTwistmasGiftStatus writes.
			_hasCollectedNonMemberGift = bool.Parse(giftEntry[0]);
			_hasCollectedMemberGift = bool.Parse(giftEntry[1]);
		} else {
			_hasCollectedNonMemberGift = false;
			_hasCollectedMemberGift = false;
		}

		Debug.Log("[TwistmasGiftsView] hasCollectedNonMemberGift : " + _hasCollectedNonMemberGift);
		Debug.Log("[TwistmasGiftsView] hasCollectedMemberGift : " + _hasCollectedMemberGift);
	}

	private void ShowNonMemberGift(bool isVisible)
	{
		_nonMemberGift.gameObject.SetActive(isVisible);

		if (isVisible) {
			if (_canPlayerOpenGifts)
				_potionsGiftAwardController.SetGiftAsReady();

			// The listener is added even when opening is not yet allowed, so early clicks reach
			// ComeBackLaterToOpenGift.
			_nonMemberGift.onClick.AddListener(OnNonMemberGiftClicked);
		}
	}

	private void OnNonMemberGiftClicked()
	{
		if (_isOnline) {
			if (_canPlayerOpenGifts) {
				// Listeners are removed before awarding so a second tap cannot award the gift
				// again.
				_nonMemberGift.onClick.RemoveAllListeners();
				// The collected flag is persisted before the award animation starts.
				SetNonMemberGiftAsCollected();
				_potionsGiftAwardController.AwardAllPotions(_gameModel);
				Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasNonMemberGiftOpened, new Dictionary<string, object>(), null));
			} else 
				ComeBackLaterToOpenGift();
		} else
			Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_twistmas_gift", OnReturnOnlineRetry, ()=>{}));
	}

	private void SetNonMemberGiftAsCollected()
	{
		_hasCollectedNonMemberGift = true;
		SerializeTwistmasGiftStatus();
	}

	private void ShowMemberGift(bool isVisible)
	{
		_memberGift.gameObject.SetActive(isVisible);

		if (isVisible) {
			if (_canPlayerOpenGifts)
				_moshlingGiftAwardController.SetSparkleGiftAsReady();

			_memberGift.onClick.AddListener(OnMemberGiftClicked);
		}
	}

	private void OnMemberGiftClicked()
	{
		if (_isOnline) {
			if (_canPlayerOpenGifts) {
				// Same order as the non-member gift: the listener is removed and the flag saved
				// before the moshling award begins.
				_memberGift.onClick.RemoveAllListeners();
				SetMemberGiftAsCollected();
				_moshlingGiftAwardController.AwardPresentMoshling(_gameModel);
				Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasMemberGiftOpened, new Dictionary<string, object>(), null));
			} else 
				ComeBackLaterToOpenGift();
		} else
			Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_twistmas_gift", OnReturnOnlineRetry, ()=>{}));
	}

	private void SetMemberGiftAsCollected()
	{
		_hasCollectedMemberGift = true;
		SerializeTwistmasGiftStatus();
	}

	private void ComeBackLaterToOpenGift()
	{
		Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_tree_home_early_present", null, null, false, false, 5, true));
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.TwistmasGiftClickedEarly, new Dictionary<string, object>(), null));
	}

	private void SerializeTwistmasGiftStatus()
	{
		// Concatenating bools writes their ToString form, for example "False,True", which
		// ParseTwistmasGiftStatus splits back on the comma.
		PersistanceSystem.PersistData(PersistanceKey.TWISTMAS_GIFTS, _hasCollectedNonMemberGift + "," + _hasCollectedMemberGift);
	}

	public void OnExitHallEntrance()
	{
		// Reuses OnDestroy only to strip listeners; the object itself stays alive.
		OnDestroy();
	}

	private void OnDestroy()
	{
		Debug.Log("[TwistmasGiftsView] OnDestroy");
		_memberGift.onClick.RemoveAllListeners();
		_nonMemberGift.onClick.RemoveAllListeners();
	}
}
