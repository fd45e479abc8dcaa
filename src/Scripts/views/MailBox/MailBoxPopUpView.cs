/*
 * Hosts the mailbox popup, with news, gifts and friends panels plus an empty-state panel. Setup
 * wires each panel with OnTabPressed, so opening any tab first hides all the others. It then hides
 * everything and opens a starting panel. Closing runs through HandleOnClose, which the news panel
 * and the item collection animation also call. It cleans up listeners, runs the dismissal callback
 * unless a mail navigated elsewhere, and destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPopUpView : MonoBehaviour
{
    [SerializeField] private Button _closeButton;
    [SerializeField] private MailBoxPopUpItemCollectionAnimationView _itemCollectionAnimationView;
    [SerializeField] private GameObject _loadingSpinner;

    [Header("Panels")]
    [SerializeField] private MailBoxPopUpNewsView _newsPanel;
    [SerializeField] private MailBoxPopUpGiftView _giftsPanel;
    [SerializeField] private MailBoxPopUpFriendView _friendsPanel;
    [SerializeField] private MailBoxPopUpEmptyView _emptyPanel;

    private Action _onDismissedCallback;
    private bool _isUILocked;

    public void Setup(GameModel gameModel, MailBoxController mailBoxController, Action onDismissedCallback)
    {
        Debug.Log("[MailBoxPopUpView] Setup");

        _isUILocked = false;
        _onDismissedCallback = onDismissedCallback;

        _itemCollectionAnimationView.Setup(gameModel, HandleOnClose);
        _newsPanel.Setup(gameModel, OnTabPressed, HandleOnClose);
        _giftsPanel.Setup(this, gameModel, OnTabPressed, mailBoxController, _emptyPanel, _itemCollectionAnimationView);
        _friendsPanel.Setup(this, gameModel, OnTabPressed, mailBoxController.FriendedController, _emptyPanel, _itemCollectionAnimationView);
        SetAllPanelsToInactive();
        _closeButton.onClick.AddListener(OnClosePressed);

        _loadingSpinner.SetActive(false);

        InitStartingPanel();
    }

    /// <summary>
    /// Opens the first panel with notifications, in the order news, gifts, friends. If none have
    /// any, it opens news.
    /// </summary>
    private void InitStartingPanel()
    {
        if(_newsPanel.GetNotificationAmount() > 0)
        {
            _newsPanel.ForceShow();
        }
        else if(_giftsPanel.GetNotificationAmount() > 0)
        {
            _giftsPanel.ForceShow();
        }
        else if (_friendsPanel.GetNotificationAmount() > 0)
        {
            _friendsPanel.ForceShow();
        }
        else
        {
            _newsPanel.ForceShow();
        }
    }

    private void OnTabPressed()
    {
        Debug.Log("[MailBoxPopUpView] OnTabPressed");
        SetAllPanelsToInactive();
    }

    /// <summary>
    /// Only visible panels are hidden, which also saves the news read state. The empty panel is
    /// always hidden.
    /// </summary>
    private void SetAllPanelsToInactive()
    {
        if (!_newsPanel.IsHidden)
        {
            _newsPanel.Hide();
        }

        if (!_giftsPanel.IsHidden)
        {
            _giftsPanel.Hide();
        }

        if (!_friendsPanel.IsHidden)
        {
            _friendsPanel.Hide();
        }

        _emptyPanel.Hide();
    }

    /// <summary>
    /// The close button does nothing while the UI is locked. The news panel is hidden first so its
    /// read flags are saved.
    /// </summary>
    private void OnClosePressed()
    {
        if (!_isUILocked)
        {
            _newsPanel.Hide();
            HandleOnClose(false);
        }
    }

    private void HandleOnClose(bool navigatedToNewArea)
    {
        Debug.Log("[MailBoxPopUpView] OnClosePressed");

        _closeButton.onClick.RemoveAllListeners();

        _newsPanel.Destroy();
        _giftsPanel.Destroy();

        // When a mail loaded another area, the dismissal callback is skipped.
        if(!navigatedToNewArea)
        {
            _onDismissedCallback();
        }

        Destroy(gameObject);
    }

    public void SetUILockStatus(bool isLocked)
    {
        Debug.Log("[MailBoxPopUpView] SetUILockStatus");
        _isUILocked = isLocked;
    }

    public bool IsUILocked()
    {
        return _isUILocked;
    }

}
