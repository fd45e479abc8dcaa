/*
 * Walks the wandering moshling back and forth between the screen edges with linear tweens, showing
 * the animation for the opposite direction. When a drag ends, it reverses direction from where the
 * moshling was dropped. UpdateEffects periodically reapplies the backwards animation. ResetEffects
 * and ForceReset kill the running tween.
 */
using UnityEngine;
using DG.Tweening;

public class MoonwalkPotion : AbstractPotion {
    private Vector3 _startScale;
    private MoshlingView _moshlingView;
    private float _maxXPosition;
    private bool _isGoingLeft;
    private Tweener _tweener;

    private bool _isWaitingForDragEnd;
    private float _timer;

    protected override void ResetEffects(TweenCallback onComplete) {
        _tweener.Kill();
        _isWaitingForDragEnd = false;
        _tweener = null;
        _wanderingMoshling.ForceIdle();
        onComplete();
    }

    public override void ApplyEffects() {
        _moshlingView = _wanderingMoshling.GetComponentInChildren<MoshlingView>();
        BoxCollider2D moshlingCollider = _wanderingMoshling.GetComponentInChildren<BoxCollider2D>();
        // Right edge of the camera view in world x, less half the collider width; its negation is
        // used as the left limit.
        _maxXPosition = Camera.main.ViewportToWorldPoint(Vector2.one).x - moshlingCollider.bounds.extents.x;
        MoveLeft();
    }

    private void MoveLeft() {
        Debug.Log("MoonwalkMoveLeft");
        _isGoingLeft = true;
        _isWaitingForDragEnd = false;
        _timer = 0;
        _moshlingView.ChangeAnimation(MoshlingAnimation.RIGHT);
        // Each leg's OnComplete starts the other leg unless the potion has expired, which keeps
        // the walk looping.
        _tweener = _wanderingMoshling.transform.DOMoveX(-_maxXPosition, MoveSpeed()).SetEase(Ease.Linear).OnComplete(() => {
            if (!expired) {
                MoveRight();
            }
        });
    }

    private void MoveRight() {
        Debug.Log("MoonwalkMoveRight");
        _isGoingLeft = false;
        _isWaitingForDragEnd = false;
        _timer = 0;
        _moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
        _tweener = _wanderingMoshling.transform.DOMoveX(_maxXPosition, MoveSpeed()).SetEase(Ease.Linear).OnComplete(() => {
            if (!expired) {
                MoveLeft();
            }
        });
    }

    /// <summary>
    /// Returns the tween duration in seconds, half the distance to the target edge: going from x =
    /// 1 toward a limit of -5 takes 3 s.
    /// </summary>
    private float MoveSpeed() {
        float distance = 0f;

        if (_isGoingLeft) {
            distance = Mathf.Abs(_wanderingMoshling.gameObject.transform.localPosition.x - (-_maxXPosition));
        } else {
            distance = Mathf.Abs(_maxXPosition - _wanderingMoshling.gameObject.transform.localPosition.x);
        }

        return distance * 0.5f;
    }

    override public void UpdateEffects() {
        base.UpdateEffects();
        if (!expired) {
            if (_wanderingMoshling.IsDragged()) {
                if (!_isWaitingForDragEnd) {
                    _isWaitingForDragEnd = true;
                }
            } else {
                // Counts UpdateEffects calls while the moshling is not dragged; past 60, it
                // reapplies the backwards animation if another one is showing.
                _timer++;
                if (_timer > 60f) { // Make the moshling animate back the other way.
                    _timer = 0f;
                    if (_isGoingLeft) {
                        if (_moshlingView.GetCurrentAnimation() != MoshlingAnimation.RIGHT) {
                            _moshlingView.ChangeAnimation(MoshlingAnimation.RIGHT);
                        }
                    } else {
                        if (_moshlingView.GetCurrentAnimation() != MoshlingAnimation.LEFT) {
                            _moshlingView.ChangeAnimation(MoshlingAnimation.LEFT);
                        }
                    }

                }
                // First call after a drag ends: restarts the walk the other way from the current
                // position.
                if (_isWaitingForDragEnd) {
                    _isWaitingForDragEnd = false;
                    StopCurrentMovementAndRestartOpposit();
                }
            }
        }
    }

    /// <summary>
    /// Kills the current leg and starts the opposite one; MoveLeft and MoveRight set _isGoingLeft
    /// themselves.
    /// </summary>
    private void StopCurrentMovementAndRestartOpposit() {
        if (_tweener != null) {
            _tweener.Kill();
        }
        if (!expired) {
            if (_isGoingLeft) {
                MoveRight();
            } else {
                MoveLeft();
            }
        }
    }

    /// <summary>
    /// Kills the walk tween before handing over to the base reset.
    /// </summary>
    public override void ForceReset() {
        _isWaitingForDragEnd = false;
        _tweener.Kill();
        _tweener = null;
        base.ForceReset();
    }
}
