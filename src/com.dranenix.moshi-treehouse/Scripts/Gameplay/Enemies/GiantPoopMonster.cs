using UnityEngine;
using DG.Tweening;

public class GiantPoopMonster : Enemy {

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private AudioClip[] _hitClips;

    private float _currentScale;

    private int _startingHealth;

    /// <summary>
    /// Awards rox, then dies.
    /// </summary>
    public override void Die() {
        EventManager.Instance.TriggerEvent(new AwardRoxEvent(15, "Treehouse", true, true));
        base.Die();
    }

    /// <summary>
    /// Setup the poop.
    /// </summary>
    public void Setup() {
        // Thirty taps defeat the monster, and the per-tap shrink step is derived from this value.
        _startingHealth = 30;
        health = _startingHealth;
        // Only the x scale is read; the tap tween writes the same value to x and y and keeps z at
        // 1.
        _currentScale = transform.localScale.x;
    }

    /// <summary>
    /// Update, to detect if we have hit the giant poopmonster
    /// </summary>
    void Update() {
        // Left button or touch down, and only while the pointer is over this object.
        if (Input.GetMouseButtonDown(0) && AppUtils.IsPositionOverTarget(Input.mousePosition, gameObject)) {
            Damage();
            AnimateTap();
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _hitClips.RandomValue(), 0.6f));
        }
    }

    /// <summary>
    /// Animates a tap on the GiantPoopMonster.
    /// </summary>
    private void AnimateTap() {
        float scaleStep = CalculateScaleShrinkStep();
        // The stored scale drops by one step per tap, so a scale of 1 reaches 0 after 30 taps.
        _currentScale -= scaleStep;

        // Dip below, bounce above, then settle on the new scale, 0.1 s each for 0.3 s in total.
        transform.DOScale(new Vector3(_currentScale - scaleStep, _currentScale - scaleStep, 1), 0.1f).OnComplete(() => {
            transform.DOScale(new Vector3(_currentScale + scaleStep, _currentScale + scaleStep, 1), 0.1f).OnComplete(() => {
                transform.DOScale(new Vector3(_currentScale, _currentScale, 1), 0.1f);
            });
        });
    }

    /// <summary>
    /// Returns the health percentage we have left on the GiantPoopMonster.
    /// </summary>
    /// <returns></returns>
    private float HealthPercentage() {
        return health / _startingHealth;
    }

    /// <summary>
    /// calculate the scale shrink steps on every destruction.
    /// </summary>
    /// <returns>The scale shrink step.</returns>
    private float CalculateScaleShrinkStep() {
        // Setup must run first so _startingHealth is nonzero; with 30 the step is 1/30, about
        // 0.033.
        return 1f / (float) _startingHealth;
    }
}
