/*
 * A door that needs two clicks: the first release over it opens it, and later releases run the
 * launch callback given to Setup. Setup also resets the door to closed.
 */
using System;
using UnityEngine;

public class KitchenGameDoor : MonoBehaviour {
  [SerializeField] private GameObject _doorOpened;
  [SerializeField] private GameObject _doorClosed;

  private bool _isDoorClosed;

  private Action _onLaunchGameCallback;

  public void Setup(Action onLaunchGameCallback) {
    _onLaunchGameCallback = onLaunchGameCallback;
    SetDoor(true);
  }

  /// <summary>
  /// Polls the left-button release every frame; with a null callback, clicking the open door does
  /// nothing.
  /// </summary>
  private void Update() {
    if (Input.GetMouseButtonUp(0)) {
      if (AppUtils.IsPositionOverTarget(Input.mousePosition, this.gameObject)) {
        if (_isDoorClosed) {
          SetDoor(false);
        }
        else {
          if (_onLaunchGameCallback != null) {
            _onLaunchGameCallback();
          }
        }
      }
    }
  }

  private void SetDoor(bool isClosed) {
    _doorOpened.SetActive(!isClosed);
    _doorClosed.SetActive(isClosed);
    _isDoorClosed = isClosed;
  }
}
