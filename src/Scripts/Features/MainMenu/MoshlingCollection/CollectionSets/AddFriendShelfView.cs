/*
 * A shelf tile that shows the thumbnail of a random custom moshling. When tapped while online it
 * raises a code-entry event; otherwise it raises an offline event that carries a retry callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class AddFriendShelfView : MonoBehaviour {
    
    [SerializeField]
    Button _button;

    [SerializeField]
    Image _moshlingImage;

    [SerializeField] 
    GameObject _offLineIcon;

    public void Init(Dictionary<string, Sprite> moshlingsThumbnails, Transform target, Action onOnlineRetry)
    {
        transform.SetParent(target, false);

        // The int overload of Random.Range excludes its maximum, so any index can be chosen. For
        // example, ID 5 gives the key "custom5-1_thumbnail". The dictionary indexer throws if that
        // key is missing.
        int randomMoshlingID = _customMoshlingList[Random.Range(0, _customMoshlingList.Length)];
        string moshlingPrefabName = "custom" + randomMoshlingID + "-1_thumbnail";
        _moshlingImage.sprite = moshlingsThumbnails[moshlingPrefabName];

        _button.onClick.AddListener(() =>
        {
            // Both the previous and the current online flags must be true before the code-entry
            // event is raised.
            if (OffLineController.previousIsOnlineStatus && OffLineController.isOnline)
            {
                OnAddFriendsClicked();
            }
            else
            {
                EventManager.Instance.TriggerEvent(new OffLineEvent("offline_zoo_add_friend", onOnlineRetry, onOnlineRetry));
            }
        });
    }
    
    public void SetOffLineStatus(bool isOnline)
    {
        // The offline icon is optional, so a tile without one skips this step.
        if (_offLineIcon != null)
        {
            _offLineIcon.SetActive(!isOnline);
        }
    }

    private int[] _customMoshlingList = new int[] { 1, 2, 3, 5, 6, 7, 8, 10, 11, 12, 14, 16, 17, 21, 22, 23, 25, 26, 27, 28, 29, 30 };

    private void OnAddFriendsClicked()
    {
        EventManager.Instance.TriggerEvent(new ShowCodeEntryEvent());
    }

    private void OnDestroy()
    {
        // Removes the lambda that Init added.
        _button.onClick.RemoveAllListeners();
    }
}
