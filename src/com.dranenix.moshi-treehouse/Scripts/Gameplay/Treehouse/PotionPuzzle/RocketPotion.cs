/*
 * Launches the wandering moshling up and drops it back. Its rigidbody is made kinematic and its
 * collider disabled so the tweens alone move it. A lift-off sequence rises to y 1.34, then y 8. A
 * separate falling sequence waits, whistles, lingers and snaps to y 0. The landing shakes the
 * screen, plays a sound and ends the potion through ForceReset; ResetEffects turns physics back
 * on.
 */
using UnityEngine;
using DG.Tweening;

public class RocketPotion : AbstractPotion {
    private Rigidbody2D _moshlingRigidbody;
    private BoxCollider2D _moshlingCollider;
    private Animator _animator;
    private AudioClip _liftOffClip;
    private AudioClip _fallingClip;
    private AudioClip _landingClip;

    protected override void ResetEffects(TweenCallback onComplete) {
        _moshlingCollider.enabled = true;
        _moshlingRigidbody.isKinematic = false;
        onComplete();
    }

    public override void ApplyEffects() {
        // Reuses the room container's Animator or adds one, then gives it the screen-shake
        // controller used on landing.
        RuntimeAnimatorController screenShakeController = AssetBundleLibrary.Instance.GetBundle(AssetBundleType.SCENES, "shared_treehouse").LoadAsset<RuntimeAnimatorController>("ScreenShake");
        GameObject treehouseContainer = GameObject.Find("TreehouseRoomContainer");
        _animator = treehouseContainer.GetComponent<Animator>();
        if (_animator == null) {
            _animator = treehouseContainer.AddComponent<Animator>();
        }
        _animator.runtimeAnimatorController = screenShakeController;

        _moshlingRigidbody = _wanderingMoshling.GetComponentInChildren<Rigidbody2D>();
        _moshlingRigidbody.isKinematic = true;

        _moshlingCollider = _wanderingMoshling.GetComponentInChildren<BoxCollider2D>();
        _moshlingCollider.enabled = false;

        _liftOffClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "LiftOff");
        _fallingClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "moshling_rocket_whistle");
        _landingClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "MoshlingDrop");

        CreateLiftOffTween();
        // Both sequences start together: lift-off takes 1.3 s, and the fall begins at 7.5 s and
        // lands at 7.7 s.
        CreateFallingTween();
    }

    private void CreateLiftOffTween() {
        Sequence liftOffSequence = DOTween.Sequence();
        liftOffSequence.AppendCallback(PlayLiftOffSound);
        // Insert and Append return the sequence, so each SetEase sets the whole sequence's ease,
        // and the later InCubic is the one that stays.
        liftOffSequence.Insert(0f, _wanderingMoshling.transform.DOMoveY(1.34f, 0.8f)).SetEase(Ease.InExpo);
        liftOffSequence.Append(_wanderingMoshling.transform.DOMoveY(8f, 0.5f)).SetEase(Ease.InCubic);
        liftOffSequence.Play();
    }

    private void CreateFallingTween() {
        Sequence fallingSequence = DOTween.Sequence();
        fallingSequence.AppendInterval(4.5f);
        fallingSequence.AppendCallback(PlayFallingSound);
        fallingSequence.AppendInterval(3f); // linger at the top for a little
        // OnComplete is attached to the whole falling sequence, so it fires when the drop to y 0
        // ends.
        fallingSequence.Append(_wanderingMoshling.transform.DOMoveY(0f, 0.2f)).SetEase(Ease.Linear).OnComplete(() => {
            // this can happen in exceptional circumstances
            if (_animator != null) {
                _animator.SetTrigger("Shake");
            }
            PlayLandingSound();
            ForceReset();
        });
        fallingSequence.Play();
    }

    private void PlayLiftOffSound() {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _liftOffClip, 1f));
    }

    private void PlayFallingSound() {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _fallingClip, 0.7f));
    }

    private void PlayLandingSound() {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _landingClip, 1f));
    }
}
