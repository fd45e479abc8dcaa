/*
 * Drives the home inventory toggle button. Init hands it the InventoryView; each toggle flips a
 * local open flag, swaps the button sprite and asks the view to toggle its minimized state.
 * SetOffLineStatus tints the button and shows an offline icon. ForceClose resets the flag and the
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeInventoryButton : MonoBehaviour {
  [SerializeField] GameObject _offLineIcon;
  [SerializeField] Color _offLineColor = Color.white;
  [SerializeField] AudioButton _button;
  [SerializeField] Image _buttonImage;
  [SerializeField] Sprite _closeSprite;
  [SerializeField] Sprite _openSprite;
  public AudioButton Button { get { return _button; } }
  /// <summary>
  /// The flag changes only through these methods. ForceClose clears it, so the next toggle calls
  /// SetOpen.
  /// </summary>
  bool _isOpen;
  private void Awake() {
    _isOpen = false;
  }

  public void SetOffLineStatus(bool isOnline) {
    // With no offline icon assigned, the button colour is left unchanged as well.
    if (_offLineIcon != null) {
      if (isOnline) {
        _buttonImage.color = Color.white;
        _offLineIcon.SetActive(false);
      } else {
        _buttonImage.color = _offLineColor;
        _offLineIcon.SetActive(true);
      }
    }
  }
  InventoryView _inventoryView;
  public void Init(InventoryView inventoryView) {
    _inventoryView = inventoryView;
  }

  public void ForceClose() {
    if (_inventoryView != null) {
      _buttonImage.sprite = _openSprite;
      _isOpen = false;
      _inventoryView.MinimizeInventory(false, true);
    }
  }

  void SetOpen() {
    _buttonImage.sprite = _closeSprite;
    _isOpen = true;
    _inventoryView.ToggleMinimized();
  }
  void SetClose() {
    _buttonImage.sprite = _openSprite;
    _isOpen = false;
    _inventoryView.ToggleMinimized();
  }
  public void ToggleOpenClose() {
    if (_isOpen) SetClose();
    else SetOpen();
  }
}
