/*
 * Halves the moshling's animation frame rate, doubles its moveSpeedModifier, and plays the tap
 * animation and a sound; ResetEffects restores both recorded values.
 */
using UnityEngine;
using DG.Tweening;

public class SlowPotion : AbstractPotion {
    private GAF.Core.GAFBakedMovieClip _movieClip;
    private uint _startingFPS;

    private float _startMoveSpeed;

    protected override void ResetEffects(TweenCallback onComplete) {
        _movieClip.settings.targetFPS = _startingFPS;
        _wanderingMoshling.moveSpeedModifier = _startMoveSpeed;
        onComplete();
    }

    public override void ApplyEffects() {
        MoshlingView moshlingView = _wanderingMoshling.GetComponentInChildren<MoshlingView>();
        _movieClip = moshlingView.GetComponent<GAF.Core.GAFBakedMovieClip>();
        // Recorded before changing, so ResetEffects restores the exact originals.
        _startingFPS = _movieClip.settings.targetFPS;
        _startMoveSpeed = _wanderingMoshling.moveSpeedModifier;
        // targetFPS is an unsigned integer, so odd rates round down: 25 becomes 12.
        _movieClip.settings.targetFPS /= 2;
        _wanderingMoshling.moveSpeedModifier *= 2;

        moshlingView.PlayTapAnimation(() => { }, 0.7f);

        AudioClip potionAudio = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "Slow");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, potionAudio, 1f));
    }
}
