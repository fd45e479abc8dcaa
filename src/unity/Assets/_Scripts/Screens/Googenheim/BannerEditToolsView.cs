/*
 * Wires the edit, delete and submit buttons on the player's own art, each passing the file name to
 * its callback. Already-submitted art keeps only delete. Submitting checks connectivity at click
 * time and raises an offline event with a retry callback instead of submitting when offline.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BannerEditToolsView : MonoBehaviour {
    [SerializeField] private Button _editButton;
    [SerializeField] private Button _deleteButton;
    [SerializeField] private Button _submitButton;
    [SerializeField] private Image _submitImg;

    [SerializeField] private Sprite _offLineSprite;

    public void Init(string fileName, bool isAlreadySubmitted, Action<string> onEditMyArt, Action<string> onDeleteMyArt, Action<string> onSubmitMyArt, bool isOnline, Action onReturnOnlineRetry) {
        _editButton.onClick.AddListener(() => onEditMyArt(fileName));
        _deleteButton.onClick.AddListener(() => onDeleteMyArt(fileName));
        _submitButton.onClick.AddListener(() => {
            // Both the previous and the current online flags must be true. Otherwise the offline
            // event gets the retry callback for both of its actions.
            if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline) {
                onSubmitMyArt(fileName);
            } else {
                Singleton<EventManager>.Instance.TriggerEvent(new OffLineEvent("offline_googenheim_send_art", onReturnOnlineRetry, onReturnOnlineRetry));
            }
        });

        // Submitted art cannot be edited or sent again, so only the delete button stays visible.
        if (isAlreadySubmitted) {
            _editButton.gameObject.SetActive(false);
            _submitButton.gameObject.SetActive(false);

        } else {
            // Offline only swaps the submit sprite; the button stays clickable, and a click then
            // goes to the offline event.
            if (!isOnline) {
                _submitImg.sprite = _offLineSprite;
            }
            _editButton.gameObject.SetActive(true);
            _submitButton.gameObject.SetActive(true);
        }
    }

    private void OnDestroy() {
        _editButton.onClick.RemoveAllListeners();
        _deleteButton.onClick.RemoveAllListeners();
        _submitButton.onClick.RemoveAllListeners();
    }
}
