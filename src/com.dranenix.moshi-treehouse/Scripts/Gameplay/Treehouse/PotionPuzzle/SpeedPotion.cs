/*
 * Triples the moshling's animation frame rate and maxWaitTime, divides its moveSpeedModifier by
 * three, and plays the tap animation and a sound; ResetEffects puts back all three recorded
 * values.
 */
using UnityEngine;
using DG.Tweening;

public class SpeedPotion : AbstractPotion {
    private GAF.Core.GAFBakedMovieClip _movieClip;
    private uint _startingFPS;

    private float _startMoveSpeed;
    private int _startWaitTime;

    protected override void ResetEffects(TweenCallback onComplete) {
        _movieClip.settings.targetFPS = _startingFPS;
        _wanderingMoshling.moveSpeedModifier = _startMoveSpeed;
        _wanderingMoshling.maxWaitTime = _startWaitTime;
        onComplete();
    }

    public override void ApplyEffects() {
        MoshlingView moshlingView = _wanderingMoshling.GetComponentInChildren<MoshlingView>();
        _movieClip = moshlingView.GetComponent<GAF.Core.GAFBakedMovieClip>();
        _startingFPS = _movieClip.settings.targetFPS;
        _startMoveSpeed = _wanderingMoshling.moveSpeedModifier;
        _startWaitTime = _wanderingMoshling.maxWaitTime;

        // Unsigned multiply: 24 fps becomes 72.
        _movieClip.settings.targetFPS *= 3;
        // Divided here, while SlowPotion doubles it; a modifier of 1 becomes about 0.333.
        _wanderingMoshling.moveSpeedModifier /= 3;
        _wanderingMoshling.maxWaitTime *= 3;

        moshlingView.PlayTapAnimation(() => { }, 0.7f);

        AudioClip potionAudio = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "Fast");
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, potionAudio, 1f));
    }
}
