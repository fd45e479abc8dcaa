/*
 * Doubles the wandering moshling's scale over one second and plays a sound; ResetEffects tweens
 * back to the recorded scale and calls back only when that tween ends.
 */
using UnityEngine;
using DG.Tweening;

public class GrowPotion : AbstractPotion {
    private const float SCALE_SPEED = 1f;

    private float _startScale;

    protected override void ResetEffects(TweenCallback onComplete) {
        _wanderingMoshling.transform.DOScale(_startScale, SCALE_SPEED).OnComplete(onComplete);
    }

    public override void ApplyEffects() {
        // Only y is read, and DOScale with a float sets all three axes: a y of 0.5 tweens to 1 on
        // each.
        _startScale = _wanderingMoshling.transform.localScale.y;
        _wanderingMoshling.transform.DOScale(_startScale * 2f, SCALE_SPEED);

        AudioClip potionAudio = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "Grow");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, potionAudio, 1f));
    }
}
