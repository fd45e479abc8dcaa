/*
 * Runs the gifts tab of the mailbox popup: it builds one tile per entry in the player's gift
 * inbox, places them on the scroller's pages, and removes them again on Hide or Destroy. Setup
 * must run first, because it stores the model, controllers and sibling views that every other
 * method uses. A tab click or ForceShow runs Show and Reset only while the view is hidden. Hide
 * clears the tiles and extra pages, so the next Show rebuilds from the current inbox. Tiles call
 * back into this view for the shared UI lock, the badge count and the collection animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tutorials;

public class MailBoxPopUpGiftView : MonoBehaviour 
{
	/// <summary>
	/// Set to true in Setup and Hide and to false only in HandleTabClicked, so further tab presses
	/// while the tab is shown do nothing.
	/// </summary>
	public bool IsHidden { get; private set; }

	//Serialized fields.
	[SerializeField] private MailBoxPopUpTabView _giftTab;
	[SerializeField] private MailBoxPopUpGridPanelScroller _gridPanelScroller;
	[SerializeField] private Text _headerLabel;
	[SerializeField] private MailBoxPopUpGiftTile _mailBoxGiftTilePrefab;

	//Private variables.
	private GameModel _gameModel;
	private Action _onTabPressed;
	private List<MailBoxPopUpGiftTile> _giftTileList = new List<MailBoxPopUpGiftTile>();
	private MailBoxController _mailBoxController;
	private MailBoxPopUpEmptyView _emptyPanel;
	private MailBoxPopUpItemCollectionAnimationView _itemCollectionAnimationView;
	private MailBoxPopUpView _mailBoxPopUpView;
	
	public void Setup(MailBoxPopUpView mailBoxPopUpView, GameModel gameModel, Action onTabPressed, MailBoxController mailBoxController, MailBoxPopUpEmptyView emptyPanel, 
	MailBoxPopUpItemCollectionAnimationView itemCollectionAnimationView)
	{
		Debug.Log("[MailBoxPopUpGiftView] Setup");

		_mailBoxPopUpView = mailBoxPopUpView;
		_gameModel = gameModel;
		_onTabPressed = onTabPressed;
		_mailBoxController = mailBoxController;
		_emptyPanel = emptyPanel;
		_itemCollectionAnimationView = itemCollectionAnimationView;

		IsHidden = true;

		_giftTab.Init(HandleTabClicked);

		_headerLabel.text = LocalizationManager.GetText("ui_mailbox_popup_gifts_title");

		UpdateNoficationCount();

		_gridPanelScroller.AddUINavListeners();
	}

	public int GetNotificationAmount()
	{
		return _gameModel.InventoryModel.GiftInbox.Count;
	}

	public void ForceShow()
	{
		_giftTab.SetActive();
		HandleTabClicked();
	}

	private void HandleTabClicked()
	{
		if (IsHidden)
		{
			_onTabPressed.Invoke();
			Show();
			IsHidden = false;
		}
	}

	private void Show()
	{
		Debug.Log("[MailBoxPopUpGiftView] Show");

		gameObject.SetActive(true);
		Reset();
	}

	public void Hide()
	{
		IsHidden = true;
		Debug.Log("[MailBoxPopUpGiftView] Hide");
		ClearOldTiles();
		_gridPanelScroller.ClearGridPagesAndCounters();
		gameObject.SetActive(false);
		_giftTab.SetInactive();
	}

	private void Reset()
	{
		Debug.Log("[MailBoxPopUpGiftView] Reset");
		List<GiftModel> _giftModelsList = _gameModel.InventoryModel.GiftInbox;
		int tilesCount = _giftModelsList.Count;
		// Pagination has to be built before any tile is created, because GetGridTransform reads
		// the pages it makes; 10 gifts give 2 pages, with tiles 0-7 on the first and 8-9 on the
		// second.
		_gridPanelScroller.InitUIPagination(tilesCount);

		for(int tileIndex = 0; tileIndex < tilesCount; tileIndex++)
		{
			MailBoxPopUpGiftTile mailBoxPopUpGiftTile = Instantiate(_mailBoxGiftTilePrefab, _gridPanelScroller.GetGridTransform(tileIndex));
			mailBoxPopUpGiftTile.Setup(_gameModel, _giftModelsList[tileIndex], _mailBoxController.GiftingController, _mailBoxController.FriendedController, this);
			_giftTileList.Add(mailBoxPopUpGiftTile);
		}

		// Activate can remove its gift from the inbox, so it runs only after every tile has been
		// given its model by the loop above.
		for(int tileIndex = 0; tileIndex < tilesCount; tileIndex++)
		{
			_giftTileList[tileIndex].Activate();
		}

		// The count is taken after activation so that the badge leaves out gifts that activated
		// tiles removed from the inbox.
		UpdateNoficationCount();

		if (tilesCount > 0)
		{
			// The end and clear events are sent before the received-gift tutorial event, and only
			// when the inbox is not empty and that tutorial is not completed.
			if(!TutorialController.HasCompletedTutorial("tutorial_mailbox_gifttab_gift_received"))
			{
				EventManager.Instance.TriggerEvent(new EndTutorialEvent());
				EventManager.Instance.TriggerEvent(new ClearTutorialEvent());
				EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_mailbox_gifttab_gift_received"));
			}
		}

		// This runs last so that, for an empty inbox, HideAllNavigation overrides the page counter
		// and buttons that InitUIPagination has just shown.
		EmptyPanelHandler(tilesCount);
	}

	private void ClearOldTiles()
	{
		for(int tileIndex = 0; tileIndex < _giftTileList.Count; tileIndex++)
		{
			_giftTileList[tileIndex].Destroy();
		}
		_giftTileList.Clear();
	}

	private void EmptyPanelHandler(int totalGifts)
	{
		if (totalGifts == 0)
		{
			_emptyPanel.ShowNoGift();
			_gridPanelScroller.HideAllNavigation();
		}
		else
		{
			_emptyPanel.Hide();
		}
	}

	public void UpdateNoficationCount()
	{
		_giftTab.SetNotification(GetNotificationAmount());
	}

	/// <summary>
	/// Compares the code against each tile's add-friend side; tiles pass a sender id here, so a
	/// sender already offered on another tile gets the claimed side instead.
	/// </summary>
	public bool IsFriendliesRequestTileAlreadyShown(string code)
	{
		for(int tileIndex = 0; tileIndex < _giftTileList.Count; tileIndex++)
		{
			if(_giftTileList[tileIndex].GetFriendlyTileCode() == code)
			{
				return true;
			}
		}
		return false;
	}

	//Destroyer.
	public void Destroy()
	{
		ClearOldTiles();
		_giftTab.Destroy();
		_gridPanelScroller.RemoveUINavListeners();
	}

	public void CollectItemAnimation(Image itemImage, bool isMoshling, int moshlingId = -1)
	{
		_itemCollectionAnimationView.CollectItemAnimation(itemImage, isMoshling, moshlingId);
	}

	public void SetUILockStatus(bool isLocked)
	{
		_mailBoxPopUpView.SetUILockStatus(isLocked);
	}

	public bool IsUILocked()
	{
		return _mailBoxPopUpView.IsUILocked();
	}
}
