/*
 * Makes the wandering moshling heavy by raising its gravity scale to 30 and removing the floor's
 * bounce. While the potion is active, it plays a stomp sound and triggers a screen shake on the
 * room container twice per walk cycle and on each landing. For a moshling with zero gravity, it
 * also turns off the parent's animator. ResetEffects restores gravity and that animator, sets
 * floor bounce to 0.2 and destroys the shake animator.
 */
using UnityEngine;
using DG.Tweening;

public class HeavyPotion : AbstractPotion {
    /// <summary>
    /// Bounce written back to the floor material on reset.
    /// </summary>
    private float _startingBounce = 0.2f;

    private GAF.Core.GAFBakedMovieClip _movieClip;

    private BoxCollider2D _treehouseFloor;
    private PhysicsMaterial2D _floorMaterial;
    private Rigidbody2D _moshlingRigidbody;
    private float _startingGravity;
    private bool _flying;
    private AudioClip _stompAudio;
    private Animator _animator;
    private bool _lifted;
    private float _timeSinceLastStomp;

    protected override void ResetEffects(TweenCallback onComplete) {
        // Destroys the Animator on the room container, whether ApplyEffects found it there or
        // added it.
        GameObject.Destroy(_animator);

        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.bounciness = _startingBounce;
        _treehouseFloor.sharedMaterial = _floorMaterial;
        _moshlingRigidbody.gravityScale = _startingGravity;
        if (_flying) {
            _wanderingMoshling.transform.parent.gameObject.GetComponent<Animator>().enabled = true;
        }
        onComplete();
    }

    public override void ApplyEffects() {
        _movieClip = _wanderingMoshling.GetComponentInChildren<GAF.Core.GAFBakedMovieClip>();
        _stompAudio = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES, "shared_treehouse", "MoshlingDrop");
        RuntimeAnimatorController screenShakeController = AssetBundleLibrary.Instance.GetBundle(AssetBundleType.SCENES, "shared_treehouse").LoadAsset<RuntimeAnimatorController>("ScreenShake");
        // Finds the room by the object name TreehouseRoomContainer, reuses its Animator or adds
        // one, and gives it the screen-shake controller.
        TreehouseRoomController treehouseRoom = GameObject.Find("TreehouseRoomContainer").GetComponent<TreehouseRoomController>();
        _animator = treehouseRoom.gameObject.GetComponent<Animator>();
        if (_animator == null) {
            _animator = treehouseRoom.gameObject.AddComponent<Animator>();
        }
        _animator.runtimeAnimatorController = screenShakeController;

        _treehouseFloor = treehouseRoom.GetTreehouseFloor();
        _floorMaterial = _treehouseFloor.sharedMaterial;
        _floorMaterial.bounciness = 0f;
        _treehouseFloor.sharedMaterial = _floorMaterial;

        _moshlingRigidbody = _wanderingMoshling.GetComponentInChildren<Rigidbody2D>();
        _startingGravity = _moshlingRigidbody.gravityScale;
        // If the moshling is at 0 gravity, they are flying by default, so set this and stop the animator
        if (_startingGravity == 0f) {
            _flying = true;
            _wanderingMoshling.transform.parent.gameObject.GetComponent<Animator>().enabled = false;
        }
        _moshlingRigidbody.gravityScale = 30f;
    }

    public override void UpdateEffects() {
        base.UpdateEffects();

        if (!expired) {
            if (_movieClip.currentSequence.name == "left" || _movieClip.currentSequence.name == "right") {
                // Length of one play of the walk sequence in seconds: frames 0 to 24 at 24 fps
                // give 1 s, so a stomp fires once the timer passes 0.5 s.
                float sequenceDuration = (_movieClip.currentSequence.endFrame - _movieClip.currentSequence.startFrame) / (float) _movieClip.settings.targetFPS;
                // This value will ensure that each time the animation plays once, we get a stomp.
                if (_timeSinceLastStomp > sequenceDuration * 0.5f) {
                    _timeSinceLastStomp = 0f;
                    TriggerStompSound();
                    // this can happen in exceptional circumstances
                    if (_animator != null) {
                        _animator.SetTrigger("Shake");
                    } else {
                        // So, we need to handle cleanup if it's still set.
                        ForceReset();
                    }

                } else {
                    _timeSinceLastStomp += Time.deltaTime;
                }
            } else {
                // Cleared whenever the moshling is not walking left or right, so each walk starts
                // counting from zero.
                _timeSinceLastStomp = 0f;
            }

            // 'Stomp' on the landing
            if (!_moshlingRigidbody.IsTouching(_treehouseFloor) && !_lifted) {
                // Off the floor and not yet marked: remember the lift so the next contact counts
                // as one landing.
                _lifted = true;
            } else if (_moshlingRigidbody.IsTouching(_treehouseFloor) && _lifted) {
                // Back on the floor after a lift: clear the flag so this landing stomps only once.
                _lifted = false;
                TriggerStompSound();
                // this can happen in exceptional circumstances
                if (_animator != null) {
                    _animator.SetTrigger("Shake");
                } else {
                    // So, we need to handle cleanup if it's still set.
                    ForceReset();
                }
            }
        }
    }

    /// <summary>
    /// Plays the stomp clip loaded in ApplyEffects at full volume.
    /// </summary>
    private void TriggerStompSound() {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _stompAudio, 1f));
    }
}
