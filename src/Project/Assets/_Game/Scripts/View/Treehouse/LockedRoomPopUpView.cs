/*
 * A popup that tells how many more moshlings a locked room needs and closes itself from its close
 * button or the back button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedRoomPopUpView : MonoBehaviour {
  [SerializeField] Button _closeBtn;
  [SerializeField] Text _bodyLabel;

  public void Setup(int numberOfMoshlingMissing) {
    _bodyLabel.text = LocalizationManager.GetText("room_locked_popup_body_1") + " " + 
                      numberOfMoshlingMissing.ToString() + " " +
                      LocalizationManager.GetText("room_locked_popup_body_2");
    // Both routes call Destroy, which unregisters both before destroying the object. The inner
    // Destroy(gameObject) resolves to Unity's Object.Destroy.
    _closeBtn.onClick.AddListener(Destroy);
    BackButtonManager.Instance.AddReceiver(Destroy);
  }

  public void Destroy() {
    _closeBtn.onClick.RemoveAllListeners();
    BackButtonManager.Instance.RemoveReceiver(Destroy);
    Destroy(gameObject);
  }
}
