using UnityEngine;

// A moshling standing in the arcade, or the favourite in a ground room (kitchen, entrance hall).
public class ArcadeMoshlingView : MonoBehaviour {
  [SerializeField] private Transform _moshlingTarget;
  [SerializeField] private float _moshlingScale = 0.0125f;

  private MoshlingView _moshlingView;

  public void Setup(MoshlingInfo moshlingInfo) {
    if (_moshlingView != null) {
      Destroy(_moshlingView.gameObject);
    }
    _moshlingView = MoshlingLoader.Load(moshlingInfo.filename, _moshlingTarget, _moshlingScale);
    _moshlingView.SetLayer(-2, "Foreground");
    _moshlingView.ChangeAnimation(MoshlingAnimation.IDLE);
  }
}
