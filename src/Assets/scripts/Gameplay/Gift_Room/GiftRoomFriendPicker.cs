/*
 * Fills a grid with one selectable entry per friendly moshling and pads it to eight cells with
 * placeholders. Cell size is derived from the parent's width. Tapping a friend either selects it
 * directly or disables every entry and opens a confirmation pop-up. Both choosing in the pop-up
 * and dismissing it (including via the back button) close the pop-up and unregister the back
 * handler. The outcome reaches the caller through _onFriendSelected, which placeholders call with
 * null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiftRoomFriendPicker : MonoBehaviour
{
    [SerializeField] GridLayoutGroup _friendGrid = null;
    [SerializeField] GiftRoomFriendView _friendPrefab = null;
    [SerializeField] GameObject _noFriendPrefab = null;
    [SerializeField] ConfirmFriendPopUp _confirmFriendPopUp = null;

    System.Action<MoshlingInfo> _onFriendSelected = null;
    List<GiftRoomFriendView> _friendEntries = new List<GiftRoomFriendView>();
    int _giftSendLimit = 0;
    Dictionary<string, MoshlingBondModel> _bondModels = null;
    string _userID = null;

    public void Setup(string userID, List<MoshlingModel> friendlies, Dictionary<string, MoshlingBondModel> bondModels, int giftSendLimit, System.Action<MoshlingInfo> onFriendSelected)
    {
        _userID = userID;
        _onFriendSelected = onFriendSelected;
        _giftSendLimit = giftSendLimit;
        _bondModels = bondModels;

        for (int i = 0; i < friendlies.Count; i++)
        {
            // Every friend's code must have an entry in bondModels, or the dictionary lookup
            // throws.
            CreateFriendEntry(friendlies[i].moshlingInfo, bondModels[friendlies[i].moshlingInfo.code]);
        }
        // Pads the grid to eight cells, e.g. 3 friends gives 5 placeholder cells. Eight or more
        // friends add none.
        if (friendlies.Count < 8)
        {
            for (int i = friendlies.Count; i < 8; i++)
            {
                CreateNoFriendEntry();
            }
        }

        // Calculate element sizes
        RectTransform myRect = GetComponent<RectTransform>();
        // Width is this rect's anchor span times the parent's width. E.g. anchors 0 to 1 over a
        // 900-wide parent give 900, so cells are round(900 / 4.5) = 200 square, with 20 spacing
        // and 20 left padding.
        float parentWidth = (myRect.anchorMax.x-myRect.anchorMin.x) * transform.parent.GetComponent<RectTransform>().sizeDelta.x;
        float w2hRatio = 1f;
        int rowWidth = Mathf.RoundToInt(parentWidth/4.5f);
        int rowHeight = Mathf.RoundToInt(rowWidth * w2hRatio);
        _friendGrid.cellSize = new Vector2(rowWidth, rowHeight);
        _friendGrid.spacing = new Vector2(rowWidth * 0.1f, rowHeight * 0.1f);
        _friendGrid.padding.left = Mathf.RoundToInt(rowWidth * 0.1f);
    }

    /// <summary>
    /// Pushes a new daily limit to every entry so their "sent/limit" labels update.
    /// </summary>
    public void UpdateLimits(int giftSendLimit)
    {
        _giftSendLimit = giftSendLimit;
        for (int i = 0; i < _friendEntries.Count; ++i)
        {
            _friendEntries[i].UpdateLimits(giftSendLimit);
        }
    }

    /// <summary>
    /// Each entry re-reads its bond model before being re-enabled, so progress changed while hidden
    /// is shown.
    /// </summary>
    public void Show()
    {
        for (int i = 0; i < _friendEntries.Count; ++i)
        {
            _friendEntries[i].Refresh();
            _friendEntries[i].Enable();
        }
        
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        for (int i = 0; i < _friendEntries.Count; ++i)
        {
            _friendEntries[i].Disable();
        }

        gameObject.SetActive(false);
    }

    public void Dispose()
    {
        for (int i = 0; i < _friendEntries.Count; ++i)
        {
            _friendEntries[i].Dispose();
            Destroy(_friendEntries[i].gameObject);
        }

        _friendEntries.Clear();
    }

    private void CreateFriendEntry(MoshlingInfo friendInfo, MoshlingBondModel bondModel)
    {
        GiftRoomFriendView friendView = Instantiate(_friendPrefab, _friendGrid.transform);
        friendView.Setup(friendInfo, bondModel, _giftSendLimit, HandleFriendTapped);
        _friendEntries.Add(friendView);
    }

    /// <summary>
    /// Picks the friend straight away only when the limit is 1 and this friend has already received
    /// exactly that many gifts today. Every other case goes through the confirmation pop-up.
    /// </summary>
    private void HandleFriendTapped(MoshlingInfo friendInfo)
    {
        Debug.Log("[GiftRoomFriendPicker] HandleFriendTapped ");
        if (_bondModels[friendInfo.code].giftsSentToday == _giftSendLimit && _giftSendLimit == 1)
        {
            _onFriendSelected(friendInfo);
        }
        else
        {
            // Disable all the friend buttons
            for (int i = 0; i < _friendEntries.Count; ++i)
            {
                _friendEntries[i].Disable();
            }

            // Show a confirm pop up
            _confirmFriendPopUp.Setup(_userID, friendInfo, _bondModels[friendInfo.code], _giftSendLimit, HandleFriendChosen, HandleConfirmPopUpDismissed);
            // The back button dismisses the pop-up the same way as its own dismiss callback.
            BackButtonManager.Instance.AddReceiver(HandleConfirmPopUpDismissed);
        }
    }

    /// <summary>
    /// Closes the pop-up and reports the choice. The entries stay disabled because the picker is
    /// expected to move on.
    /// </summary>
    private void HandleFriendChosen(MoshlingInfo friendInfo)
    {
        _confirmFriendPopUp.Dispose();
        _onFriendSelected(friendInfo);
        BackButtonManager.Instance.RemoveReceiver(HandleConfirmPopUpDismissed);
    }

    /// <summary>
    /// Re-enables the entries disabled in HandleFriendTapped before closing the pop-up.
    /// </summary>
    private void HandleConfirmPopUpDismissed()
     {
        for (int i = 0; i < _friendEntries.Count; ++i)
        {
            _friendEntries[i].Enable();
        }

        _confirmFriendPopUp.Dispose();
        BackButtonManager.Instance.RemoveReceiver(HandleConfirmPopUpDismissed);
     }

    /// <summary>
    /// Placeholder cells are not added to _friendEntries, so Show, Hide and UpdateLimits do not
    /// touch them. Their click reports a null friend.
    /// </summary>
    private void CreateNoFriendEntry()
    {
        GameObject noFriendEntry = Instantiate(_noFriendPrefab, _friendGrid.transform);

        noFriendEntry.GetComponent<Button>().onClick.AddListener(() =>
        {
            _onFriendSelected(null);
        });
    }
}
