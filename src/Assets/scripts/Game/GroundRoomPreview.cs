/*
 * Wraps a ground-room thumbnail button with a notification badge that starts hidden, lets its
 * sprite be swapped, and removes the button's click listeners when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroundRoomPreview : MonoBehaviour {
  [SerializeField]
  private AudioButton _audioButton;
  [SerializeField]
  private Image _notificationIcon;

  public AudioButton Button {
    get {
      return _audioButton;
    }
  }

  void Awake() {
    SetNotificationIcon(false);
  }

  public void SetNotificationIcon(bool isOn) {
    _notificationIcon.gameObject.SetActive(isOn);
  }

  void OnDestroy() {
    _audioButton.onClick.RemoveAllListeners();
  }

  public void ChangeDefaultThumbnail(Sprite sprite) {
    _audioButton.GetComponent<Image>().sprite = sprite;
  }
}
