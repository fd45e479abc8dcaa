/*
 * Manages the friends tab of the mailbox pop-up, with one tile per entry in the
 * FriendedController's usersWhoFriendedYou list. Setup must run first: it wires the tab to
 * HandleTabClicked and seeds the tab badge from the list count. Opening the tab calls the supplied
 * onTabPressed action, then activates the view and rebuilds tiles and grid pages from scratch;
 * Hide destroys them again. Tiles report back through DecreaseNoficationAmount, SetUILockStatus
 * and CollectItemAnimation, and the last two forward to the pop-up view and the collection
 * animation view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Tutorials;

public class MailBoxPopUpFriendView : MonoBehaviour
{
    [SerializeField]
    private MailBoxPopUpTabView _friendTab;

    [SerializeField]
    private MailBoxPopUpGridPanelScroller _gridPanelScroller;

    [SerializeField]
    private Text _headerLabel;

    [SerializeField]
    private MailBoxPopUpFriendedTile _mailBoxPopUpFriendedTilePrefab;

    private GameModel _gameModel;

    private Action _onTabPressed;

    private List<MailBoxPopUpFriendedTile> _friendedTileList = new List<MailBoxPopUpFriendedTile>();

    /// <summary>
    /// Set to true in Setup and cleared only by HandleTabClicked, so further clicks on an open tab
    /// are ignored.
    /// </summary>
    public bool IsHidden { get; private set; }
    private FriendedController _friendedController;
    private MailBoxPopUpEmptyView _emptyPanel;
    private MailBoxPopUpItemCollectionAnimationView _itemCollectionAnimationView;
    private MailBoxPopUpView _mailBoxPopUpView;
    /// <summary>
    /// Badge count for the tab. It is reset to the list count in Setup and in each Reset, and
    /// lowered by one per claimed tile.
    /// </summary>
    private int _notificationAmount;

    public void Setup(MailBoxPopUpView mailBoxPopUpView, GameModel gameModel, Action onTabPressed, FriendedController friendedController,
                      MailBoxPopUpEmptyView emptyPanel, MailBoxPopUpItemCollectionAnimationView itemCollectionAnimationView)
    {
        Debug.Log("[MailBoxPopUpFriendView] Setup");
        _mailBoxPopUpView = mailBoxPopUpView;
        _gameModel = gameModel;
        _onTabPressed = onTabPressed;
        _friendedController = friendedController;
        _emptyPanel = emptyPanel;
        _itemCollectionAnimationView = itemCollectionAnimationView;

        IsHidden = true;
            
        _friendTab.Init(HandleTabClicked);

        _headerLabel.text = LocalizationManager.GetText("ui_mailbox_popup_friends_title");

        _notificationAmount = _friendedController.usersWhoFriendedYou.Count;
        UpdateNoficationCount();
        _gridPanelScroller.AddUINavListeners();
    }

    public int GetNotificationAmount()
    {
        return _notificationAmount;
    }

    public void ForceShow()
    {
        _friendTab.SetActive();
        HandleTabClicked();
    }

    private void HandleTabClicked()
    {
        if (IsHidden) {
            _onTabPressed();
            Show();
            IsHidden = false;
        }
    }

    private void Show()
    {
        Debug.Log("[MailBoxPopUpFriendView] Show");
        gameObject.SetActive(true);
        Reset();
    }

    public void Hide()
    {
        IsHidden = true;

        Debug.Log("[MailBoxPopUpFriendView] Hide");
        ClearOldTiles();
        _gridPanelScroller.ClearGridPagesAndCounters();

        gameObject.SetActive(false);
        _friendTab.SetInactive();
    }

    private void Reset()
    {
        Debug.Log("[MailBoxPopUpFriendView] Reset");
        // Tiles are rebuilt from the controller's current list, so a user removed after a claim
        // does not reappear when the tab opens again.
        int totalCode = _friendedController.usersWhoFriendedYou.Count;

        _gridPanelScroller.InitUIPagination(totalCode);

        for (int i = 0; i < totalCode; i++) {
            // Each tile is parented to the grid cell for index i, as laid out by InitUIPagination.
            MailBoxPopUpFriendedTile mailBoxPopUpFriendedTile = Instantiate(_mailBoxPopUpFriendedTilePrefab, _gridPanelScroller.GetGridTransform(i));
            mailBoxPopUpFriendedTile.Setup(_gameModel, _friendedController.usersWhoFriendedYou[i], _friendedController, this);
            _friendedTileList.Add(mailBoxPopUpFriendedTile);
        }

        // Recounting here replaces any decrements made while the tab was last open. For example, a
        // list of 3 with one entry claimed reopens with a badge of 2.
        _notificationAmount = totalCode;
        UpdateNoficationCount();
        // The first-friended tutorial fires only when at least one tile exists. The current
        // tutorial is ended and cleared before the new one starts.
        if (totalCode > 0 && !TutorialController.HasCompletedTutorial("tutorial_mailbox_friendedtab_first_friended")) {
            Singleton<EventManager>.Instance.TriggerEvent(new EndTutorialEvent());
            Singleton<EventManager>.Instance.TriggerEvent(new ClearTutorialEvent());
            Singleton<EventManager>.Instance.TriggerEvent(new TutorialEvent("tutorial_mailbox_friendedtab_first_friended",
                null, null, false, false, 5f, true));
        }

        EmptyPanelHandler(totalCode);
    }

    private void ClearOldTiles()
    {
        for (int i = 0; i < _friendedTileList.Count; i++) {
            _friendedTileList[i].Destroy();
        }
        _friendedTileList.Clear();
    }

    private void EmptyPanelHandler(int totalGifts)
    {
        if (totalGifts == 0) {
            _emptyPanel.ShowNoFriend();
            _gridPanelScroller.HideAllNavigation();
        } else {
            _emptyPanel.Hide();
        }
    }

    private void UpdateNoficationCount()
    {
        _friendTab.SetNotification(_notificationAmount);
    }

    public void DecreaseNoficationAmount()
    {
        // Has no lower bound; each successful claim on a tile calls this once.
        _notificationAmount--;
        UpdateNoficationCount();
    }

    /// <summary>
    /// Only tiles on their add-friend side return a non-empty code, so only they can match a real
    /// code. An empty string matches every other tile.
    /// </summary>
    public bool IsFriendliesRequestTileAlreadyShown(string code)
    {
        for (int i = 0; i < _friendedTileList.Count; i++) {
            if (_friendedTileList[i].GetFriendlyTileCode() == code) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike Hide, this also tears down the tab and removes the navigation listeners that Setup
    /// added.
    /// </summary>
    public void Destroy()
    {
        ClearOldTiles();
        _friendTab.Destroy();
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
