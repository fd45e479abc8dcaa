/*
 * Simulates a friend who gifts back. Sending it a gift starts a timer, and once server time passes
 * the due time, the next GetGifts call may create a gift from this friend. The pending gift, the
 * timer and the first-gift flag are stored through PersistanceSystem, so a running wait or an
 * unclaimed gift survives a restart. The friend ID, delay, reply chance and gift types and
 * rarities come from a JSON config. The first gift back is created whenever the timer comes due,
 * and later ones depend on the reply chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FakeFriendController
{
	private string _fakeFriendId;
	private int _minutesBeforeGiftBack;
	private float _chanceOfReply;

	private ItemType _firstGiftItemType;
	private ItemRarety _firstGiftItemRarety;
	private ItemType _giftItemType;
	private ItemRarety _giftItemRarety;

	private bool _isFirstGiftBack;
	private bool _isWaitingForGiftToSend;
	private DateTime _nextGiftBackTime;
	private GiftModel _fakeFriendGift;

	/// <summary>
	/// The stored first-gift flag is read with bool.Parse, so it must be "true" or "false" in any
	/// letter case.
	/// </summary>
	public FakeFriendController (string fakeFriendJson)
	{
		Debug.Log("[FakeFriendController] FakeFriendController");
		ParceConfig(fakeFriendJson);
		_isFirstGiftBack = bool.Parse(PersistanceSystem.GetValueFor(PersistanceKey.FAKE_FRIEND_FIRST_GIFT));
		LoadPendingFakeFriendGift ();
		LoadNextGiftBackTimer ();
	}

	private void ParceConfig(string fakeFriendJson)
	{
		var rootNode = SimpleJSON.JSON.Parse(fakeFriendJson);
		var configNode = rootNode["config"];
		_fakeFriendId = configNode["friendId"];
		_minutesBeforeGiftBack = configNode["minutesBeforeGiftBack"].AsInt;

		// A percentage of 25 becomes a 0.25 chance.
		int pourcentage = configNode["pourcentageChanceOfReply"].AsInt;
		_chanceOfReply = (pourcentage/100f);

		var firstGiftNode = rootNode["firstGift"];
		_firstGiftItemType = WheelDataParser.StringToItemType(firstGiftNode["type"]);
		_firstGiftItemRarety = WheelDataParser.StringToItemRarety(firstGiftNode["rarety"]);

		var giftNode = rootNode["gift"];
		_giftItemType = WheelDataParser.StringToItemType(giftNode["type"]);
		_giftItemRarety = WheelDataParser.StringToItemRarety(giftNode["rarety"]);
	}

	/// <summary>
	/// Reads the format written by SerializeFakeFriendGift,
	/// "transactionId|senderId|itemType|itemId", and passes the fields to GiftModel in the same
	/// order GenerateGift uses. An empty stored value means no pending gift.
	/// </summary>
	private void LoadPendingFakeFriendGift()
	{
		var giftData = PersistanceSystem.GetValueFor (PersistanceKey.FAKE_FRIEND_PENDING_GIFT_BACK);
		if (!string.IsNullOrEmpty (giftData)) {
			var giftDataArray = giftData.Split (new char[] { '|' });
			_fakeFriendGift = new GiftModel (
				(ItemType) int.Parse (giftDataArray [2]),
				int.Parse (giftDataArray [3]),
				giftDataArray [1],
				giftDataArray [0],
				false);
		}
	}

	/// <summary>
	/// "-1" is the stored marker for no running timer; any other value is parsed as the due time.
	/// </summary>
	private void LoadNextGiftBackTimer()
	{
		var timerString =  PersistanceSystem.GetValueFor(PersistanceKey.FAKE_FRIEND_GIFT_BACK_TIMER);
		if (timerString != "-1") {
			_nextGiftBackTime = DateTime.Parse(timerString);
			_isWaitingForGiftToSend = true;
		} else {
			_isWaitingForGiftToSend = false;
		}
	}

	#region Controller Interface
	public bool IsFakeFriend(string id)
	{
		return id == _fakeFriendId;
	}

	/// <summary>
	/// Matches the transaction ID that GenerateGift gives every gift from this friend.
	/// </summary>
	public bool IsGiftFromFakeFriend( string giftId )
	{
		return giftId == ("gift_" + _fakeFriendId);
	}

	/// <summary>
	/// Always answers true, so nothing limits gifts sent to this friend.
	/// </summary>
	public void CanSendGift( Action<bool> responseHandler)
	{
		Debug.Log("[FakeFriendController] CanSendGift");
		responseHandler(true);
	}
		
	/// <summary>
	/// Each send restarts the timer from now, replacing any earlier due time.
	/// </summary>
	public void SendGift(ItemType itemType, int itemID, Action<bool> responseHandler)
	{
		Debug.Log("[FakeFriendController] SendGift");
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.DummyFriendSentGift, new Dictionary<string, object>(){ { "itemType", itemType}, { "itemID", itemID}}));
		SetNextGiftBackTimer();

		responseHandler(true);
	}

	private void SetNextGiftBackTimer()
	{
		_isWaitingForGiftToSend = true;
		// With minutesBeforeGiftBack set to 30 and a server time of 10:00, the gift back becomes
		// due at 10:30.
		_nextGiftBackTime = DateTimeController.ServerTime.AddMinutes(_minutesBeforeGiftBack);
		PersistanceSystem.PersistData(PersistanceKey.FAKE_FRIEND_GIFT_BACK_TIMER, _nextGiftBackTime.ToString());
	}

	/// <summary>
	/// The timer is checked first, so a gift created in this call is added straight away. While a
	/// gift is pending, every call passes it to GiftInbox.Add.
	/// </summary>
	public void GetGifts(InventoryModel itemInventory, ItemLibrary itemLibrary)
	{
		CheckForNewGiftToSend(itemLibrary);
		Debug.Log("[FakeFriendController] GetGifts");
		if (_fakeFriendGift != null)
		{
			itemInventory.GiftInbox.Add(_fakeFriendGift);
		}
	}

	private void CheckForNewGiftToSend(ItemLibrary itemLibrary)
	{
		// Once the timer is due, it is cleared in memory and in storage before a gift is decided,
		// so each send gives at most one chance of a reply. If the earlier gift is still
		// unredeemed, the due slot is used up without creating a new one.
		if (_isWaitingForGiftToSend) {
			if (DateTimeController.ServerTime >= _nextGiftBackTime) {
				_isWaitingForGiftToSend = false;
				PersistanceSystem.PersistData (PersistanceKey.FAKE_FRIEND_GIFT_BACK_TIMER, "-1");

				if (_fakeFriendGift == null) {
					CreateGiftToSend (itemLibrary);
				}
			} else {
				Debug.Log("[FakeFriendController] Jeremy is waiting to gift back....");
			}
		}
	}

	private void CreateGiftToSend(ItemLibrary itemLibrary)
	{
		// Later gifts need a roll in [0, 1] at or below the reply chance; at 0.25 that happens
		// about one time in four.
		if (_isFirstGiftBack) {
			Debug.Log ("[FakeFriendController] This is your first gift from Jeremy!");
			_isFirstGiftBack = false;
			PersistanceSystem.PersistData (PersistanceKey.FAKE_FRIEND_FIRST_GIFT, "false");
			GenerateGift( itemLibrary, _firstGiftItemType, _firstGiftItemRarety);
		} else if ( UnityEngine.Random.Range(0f, 1f) <= _chanceOfReply ) {
			Debug.Log("[FakeFriendController] Jeremy sent you a Gift!");
			GenerateGift( itemLibrary, _giftItemType, _giftItemRarety);
		} else {
			Debug.Log("[FakeFriendController] Jeremy didn't want to send you a Gift!");
			Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.DummyFriendSentNoGift, new Dictionary<string, object>()));
		}
		// Persists the new gift, or "" when the roll produced none.
		SerializeFakeFriendGift ();
	}

	/// <summary>
	/// Picks one item at random from the library's items of the given type and rarity.
	/// </summary>
	private void GenerateGift( ItemLibrary itemLibrary, ItemType itemType, ItemRarety itemRarety)
	{
		var itemList = itemLibrary.GetItemListByRarety( itemType, itemRarety);
		var randomItem = itemList[ UnityEngine.Random.Range(0, itemList.Count) ];
		_fakeFriendGift = new GiftModel(randomItem.type, randomItem.itemID, _fakeFriendId, "gift_" + _fakeFriendId, false);
		Singleton<EventManager>.Instance.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.DummyFriendSendGift, new Dictionary<string, object>(){ { "itemType", randomItem.type}, { "itemID", randomItem.itemID}}));
	}

	private void SerializeFakeFriendGift()
	{
		var giftValue = "";
		if (_fakeFriendGift != null) {
			giftValue = string.Format ("{0}|{1}|{2}|{3}", _fakeFriendGift.transactionId, _fakeFriendGift.senderId, (int)_fakeFriendGift.itemType, _fakeFriendGift.itemId); 
		}
		PersistanceSystem.PersistData (PersistanceKey.FAKE_FRIEND_PENDING_GIFT_BACK, giftValue);
	}

	/// <summary>
	/// Clears the single pending gift whatever giftId is given, and empties its stored copy.
	/// </summary>
	public void MarkGiftAsRedeemed( string giftId, Action<bool> responseHandler)
	{
		Debug.Log("[FakeFriendController] MarkGiftAsRedeemed");
		_fakeFriendGift = null;
		SerializeFakeFriendGift ();
		responseHandler(true);
	}
	#endregion
}
