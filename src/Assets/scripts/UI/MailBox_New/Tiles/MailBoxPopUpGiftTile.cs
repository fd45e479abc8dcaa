/*
 * Shows one gift in the gifts grid and redeems it when clicked. Setup fills the front side from
 * the gift model. Activate, which runs once all tiles exist, wires the click and may jump straight
 * to the add-friend side. After a successful redemption the tile flips to the add-friend side for
 * an unknown sender, or to the claimed side otherwise, and asks the parent view to animate the
 * item. The two flags record which side is showing so that OnEnable can restore it.
 */
using System;
using System.Collections;
using Tutorials;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpGiftTile : MonoBehaviour
{
	[SerializeField] private Button _button;

	[Header("GiftFrontSide")]
	[SerializeField] private Animator _giftTileAnimator;
	[SerializeField] private Text _giftNameLabel;
	[SerializeField] private Image _giftImage;
	[SerializeField] private Text _fromLabel;
	[SerializeField] private Text _senderNameLabel;

	[Header("GiftFlipSideAddFriend")]
	[SerializeField] private MailBoxPopUpAddFriendTile _addFriendTile;

	[Header("GiftFlipSideGiftClaimed")]
	[SerializeField] private MailBoxPopUpClaimedTile _claimedTile;

	//private variables
	private GameModel _gameModel;
	private GiftModel _giftModel;
	private ItemModel _itemModel;
	private Action<MailBoxPopUpGiftTile> _onCollectGift;
	/// <summary>
	/// _isTileFlipped means the claimed side is showing and _isTileAddFriend means the add-friend
	/// side is showing; after a friend is added both flags are true, so OnEnable checks the claimed
	/// flag first.
	/// </summary>
	private bool _isTileFlipped = false;
	private bool _isTileAddFriend = false;
	private GiftCollectionController _giftingController;
	private FriendedController _friendedController;
	private MailBoxPopUpGiftView _mailBoxPopUpGiftView;

	/// <summary>
	/// Grid pages are deactivated when they scroll out, so each time the tile becomes active again
	/// this reapplies the animator state for the side marked by the flags.
	/// </summary>
	private void OnEnable()
	{
		if (_isTileFlipped)
		{
			_giftTileAnimator.SetBool("IsVisible", false);
			_claimedTile.AnimationSetVisibily(true);
		}
		else if(_isTileAddFriend)
		{
			_giftTileAnimator.SetBool("IsVisible", false);
			_addFriendTile.AnimationSetVisibily(true);
		}
		else
		{
			_giftTileAnimator.SetBool("IsVisible", true);
		}
	}

	public void Setup(GameModel gameModel, GiftModel giftModel, GiftCollectionController giftingController, FriendedController friendedController, 
	MailBoxPopUpGiftView mailBoxPopUpGiftView)
	{
		_gameModel = gameModel;
		_giftModel = giftModel;
		_giftingController = giftingController;
		_friendedController = friendedController;
		_mailBoxPopUpGiftView = mailBoxPopUpGiftView;
		_isTileFlipped = false;
		_isTileAddFriend = false;

		_senderNameLabel.text = giftModel.moshlingInfo.moshlingName;

		//Get gift model :D
		_itemModel = GetGiftItemModel(giftModel, gameModel.MoshlingLibrary, gameModel.InventoryModel);
		SetupGiftText(_itemModel);
		SetupGiftImage(_itemModel);
	}

	public void Activate()
	{
		SkipToAddFriendTile();

		_button.onClick.AddListener(OnTileClicked);
	}

	private void SkipToAddFriendTile()
	{
		// A gift with this flag starts on the add-friend side and is removed from the inbox at
		// once, so the badge count drops immediately.
		if (_giftModel.isAddSenderAsFriend)
		{
			ShowAddFriendFlipSide();
			_gameModel.InventoryModel.GiftInbox.Remove(_giftModel);
			_mailBoxPopUpGiftView.UpdateNoficationCount();
		}
	}
	
	private ItemModel GetGiftItemModel(GiftModel giftModel, MoshlingLibrary moshlingLibrary, InventoryModel inventoryModel)
	{
		if(giftModel.itemType == ItemType.MOSHLING)
		{
			return new MoshlingItemModel(moshlingLibrary.GetMoshlingModel(giftModel.itemId));
		}
		else
		{
			return inventoryModel.GetItemModel(giftModel.itemType, giftModel.itemId);
		}
	}

	private void SetupGiftText(ItemModel itemModel)
	{
		_giftNameLabel.text = itemModel.GetDisplayName();

		//Localisations
		_fromLabel.text = LocalizationManager.GetText("ui_mailbox_popup_gift_tile_from");
	}

	private void SetupGiftImage(ItemModel itemModel)
	{
		if (itemModel.type == ItemType.MOSHLING)
		{
			_giftImage.sprite = MoshlingLoader.GetThumbnail(itemModel.GetSpriteFilePath());
		}
		else
		{
			_giftImage.sprite = ItemLoader.GetSprite(itemModel.GetSpriteFilePath());
		}
	}

	private void OnTileClicked()
	{
		// The lock is held on the popup view and shared by every tile, so any further click waits
		// until this tile's response releases it.
		if (!_mailBoxPopUpGiftView.IsUILocked())
		{
			_mailBoxPopUpGiftView.SetUILockStatus(true);

			if (!_isTileAddFriend)
			{
				HandleGiftOpen();
			}
			else
			{
				// The add-friend tile received SetUILockStatus in its Setup and releases the lock
				// itself.
				_addFriendTile.OnAddFriendTileCliked();
			}
		}
	}

	private void HandleGiftOpen()
	{
		Debug.Log("[MailBoxPopUpGiftTile] HandleGiftOpen");
		_giftingController.CollectGift(_giftModel, HandleGiftRedeemedResponse);
	}
	
	private void HandleGiftRedeemedResponse(bool success)
	{
		Debug.Log("[MailBoxPopUpGiftTile] HandleGiftRedeemedResponse");
		if (success)
		{
			bool isItemMoshling = _giftModel.itemType == ItemType.MOSHLING;
			string senderId = _giftModel.senderId;
			if (senderId == "googenheim")
			{
				EventManager.Instance.TriggerEvent(new AwardMonstarEvent(500, "PicOfWeekWinner", () => { }));
			}
			int moshlingId = ShouldShowMoshlingAnimation(isItemMoshling);
			// The add-friend side is shown only for a sender other than the special id who is not
			// in friendlies and is not offered on another tile.
			if (senderId != "googenheim"
				&& !_gameModel.MoshlingLibrary.IsInFriendlies(senderId) 
				&& !_mailBoxPopUpGiftView.IsFriendliesRequestTileAlreadyShown(senderId))
			{
				ShowAddFriendFlipSide();
				TryToSaveFriendTileState(moshlingId);
			}
			else
			{
				ShowGiftClaimedSide();
			}

			_mailBoxPopUpGiftView.CollectItemAnimation(_giftImage, isItemMoshling, moshlingId);
			_mailBoxPopUpGiftView.UpdateNoficationCount();
			// After success the lock is released 0.6 seconds later; after failure it is released
			// at once, so the gift can be tried again.
			StartCoroutine(DelayedUIUnlock(0.6f));
		}
		else
		{
			_mailBoxPopUpGiftView.SetUILockStatus(false);
		}
	}

	private void TryToSaveFriendTileState(int shouldShowMoshlingAnim)
	{
		// Only when a hatch will play (id not -1) is a copy of the gift, built with true as its
		// last argument and carrying the same moshling info, added back to the inbox; the hatch
		// callback then loads the zoo and invokes the close callback.
		if(shouldShowMoshlingAnim != -1)
		{
			GiftModel giftModel = new GiftModel(_giftModel.itemType, _giftModel.itemId, _giftModel.senderId, _giftModel.transactionId, true);
			giftModel.SetMoshlingInfo(_giftModel.moshlingInfo);
			_gameModel.InventoryModel.GiftInbox.Add(giftModel);
		}
	}

	IEnumerator DelayedUIUnlock(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		_mailBoxPopUpGiftView.SetUILockStatus(false);
	}
	
	private int ShouldShowMoshlingAnimation(bool isItemMoshling)
	{
		int moshlingId = -1;
		if (isItemMoshling)
		{
			MoshlingItemModel model = _itemModel as MoshlingItemModel;
			// An Amount above 1 returns -1, so the item flies to the zoo icon and no hatch plays;
			// an Amount of 1 returns the gift's item id.
			if(model.moshlingModel.Amount > 1)
			{
				Debug.Log("[MailBoxPopUpGiftTile] Moshling is a dup, not showing animation.");
			}
			else
			{
				moshlingId = _giftModel.itemId;
			}				
		}
		return moshlingId;
	}

	private void ShowGiftClaimedSide()
	{
		_isTileFlipped = true;
		_button.onClick.RemoveAllListeners();
		_button.enabled = false;
		_claimedTile.SetClaimedLabel(LocalizationManager.GetText("ui_mailbox_popup_gift_tile_claimed"));
		_giftTileAnimator.SetTrigger("FlipAndHide");
		_claimedTile.AnimationTriggerShow();
	}

	public string GetFriendlyTileCode()
	{
		return _addFriendTile.GetFriendlyTileCode();
	}

	private void ShowAddFriendFlipSide()
	{
		if(!TutorialController.HasCompletedTutorial("tutorial_mailbox_gifttab_gift_unknown_friend"))
		{
			EventManager.Instance.TriggerEvent(new EndTutorialEvent());
			EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
			EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_mailbox_gifttab_gift_unknown_friend"));
		}

		_isTileAddFriend = true;
		_addFriendTile.Setup(_giftModel.moshlingInfo, _gameModel, _friendedController, OnFriendAdded, _mailBoxPopUpGiftView.SetUILockStatus);
		_giftTileAnimator.SetTrigger("FlipAndHide");
		_addFriendTile.AnimationTriggerShow();
	}
	
	private void OnFriendAdded(Image friend)
	{
		_button.onClick.RemoveAllListeners();
		_button.enabled = false;
		_claimedTile.SetClaimedLabel(LocalizationManager.GetText("ui_mailbox_popup_new_friend_added"));
		_isTileFlipped = true;
		_addFriendTile.AnimationTriggerHide();
		_claimedTile.AnimationTriggerShow();
		// No id is passed, so the default -1 makes the friend image fly to the zoo icon instead of
		// starting a hatch.
		_mailBoxPopUpGiftView.CollectItemAnimation(friend, true);
	}

	public void Destroy()
	{
		_button.onClick.RemoveAllListeners();
		Destroy(gameObject);
	}	
}
