/*
 * Plays a claw that fetches an uncleaned super moshling egg, using a chain of DOTween sequences:
 * enter, descend, lift, drop and exit. The last callback of each sequence starts the next one.
 * Setup must run before StartAnimation because it supplies the view that provides the egg and its
 * final holder, and the Animator used for camera shakes. At the end the completion callback runs
 * and the object destroys itself, so each instance plays once.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SuperMoshlingEggFoundAnimation : MonoBehaviour {

    [SerializeField]
    Transform[] _clawSegments;

    [SerializeField]
    Image _claw;

    [SerializeField]
    Transform _chainParent;

    [SerializeField]
    Transform _eggHolder;

    [SerializeField]
    Sprite _clawClosedSprite;

    [SerializeField]
    Sprite _clawOpenSprite;

    [Header("Audio")]
    [SerializeField]
    AudioClip _grabberStart;

    [SerializeField]
    AudioClip _grabberEnd;

    [SerializeField]
    AudioClip _grabberLoop;

    [SerializeField]
    AudioClip _grabberGrab;

    [SerializeField]
    AudioClip _eggDrop;

    MoshlingCollectionSuperMoshlingView _moshlingView;
    Animator _animator;
    Action _onComplete;

    public void Setup(MoshlingCollectionSuperMoshlingView moshlingView)
    {
        _moshlingView = moshlingView;
        // GameObject.Find looks up the object by name and returns null if none exists, in which
        // case the later SetTrigger calls would throw.
        _animator = GameObject.Find("ScrollGroup").GetComponent<Animator>();
    }

    public void StartAnimation(Action onComplete)
    {
        _onComplete = onComplete;
        gameObject.SetActive(true);
        PlayClawEnter();
    }


    void PlayClawEnter()
    {
        Sequence sequence = DOTween.Sequence();
        // The claw moves to x 30 over 1 s, then back to 0 over 0.5 s, so movement ends at 1.5 s.
        sequence.Append(transform.DOLocalMoveX(30, 1));
        sequence.Append(transform.DOLocalMoveX(0, 0.5f));
        sequence.InsertCallback(0, () => EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberStart, 1)));

        float timeBetweenSegments = 0;
        // Each segment swings to +5, -5 and then 0 degrees, 0.25 s per step, and each segment
        // starts 0.1 s after the previous one. Segment 0 starts its swings at 0.8, 1.05 and 1.3 s;
        // segment 2 starts them at 1.0, 1.25 and 1.5 s.
        for(int i = 0; i < _clawSegments.Length; i++)
        {
            sequence.Insert(0.8f + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, 5), 0.25f));
            sequence.Insert(1.05f + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, -5), 0.25f));
            sequence.Insert(1.3f + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, 0), 0.25f));
            timeBetweenSegments += 0.1f;
        }

        sequence.InsertCallback(0.9f, () => EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberEnd, 1)));
        // The appended callback runs after the longest tween ends, so the descent waits for both
        // the move and the last segment's swing.
        sequence.AppendCallback(PlayClawDecend);

        sequence.Play();
    }

    void PlayClawDecend()
    {
        Sequence sequence = DOTween.Sequence();
        // The claw makes a short hop from 220 to 270, ending at 0.35 s. The 0.2 s interval then
        // runs until 0.55 s, while the drop inserted at 0.4 s overlaps it.
        sequence.Append(transform.DOLocalMoveY(220, 0.15f));
        sequence.InsertCallback(0, () => EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberEnd, 1)));
        sequence.AppendCallback(() =>
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberGrab, 1));
            _claw.sprite = _clawOpenSprite;
        });
        sequence.InsertCallback(0.15f, () => EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(_grabberLoop, 1)));
        sequence.Append(transform.DOLocalMoveY(270, 0.2f));
        sequence.AppendInterval(0.2f);

        // GetComponentsInChildren includes the parent's own transform at index 0, which is why
        // both loops start at 1.
        Transform[] chainSegments = _chainParent.GetComponentsInChildren<Transform>();

        for (int i = 1; i < chainSegments.Length; i++)
        {
            // The chain stretches to Y scale 1.01 during the 0.4 s to 1.0 s drop and is snapped
            // back to 1 by the zero-length tweens appended below.
            sequence.Insert(0.4f, chainSegments[i].DOScaleY(1.01f, 0.6f));
        }

        // At about 1.0 s, when the claw reaches -240, the loop sound stops, the grab and drop
        // sounds play and the camera shakes.
        sequence.Insert(0.4f, transform.DOLocalMoveY(-240, 0.6f).OnComplete(() =>
        {
            EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberGrab, 1));
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggDrop, 1));

            _animator.SetTrigger("CameraShake");
        }));

        for (int i = 1; i < chainSegments.Length; i++)
        {
            sequence.Append(chainSegments[i].DOScaleY(1, 0));
        }

        sequence.AppendInterval(1);

        sequence.AppendCallback(() =>
        {
            GameObject egg = _moshlingView.GetUncleanedEgg();
            // With worldPositionStays set to false, the egg keeps its local placement under the
            // claw's holder.
            egg.transform.SetParent(_eggHolder, false);
            egg.gameObject.SetActive(true);

            _claw.sprite = _clawClosedSprite;

            PlayClawLiftEgg();
        });

        sequence.Play();
    }

    void PlayClawLiftEgg()
    {
        Sequence sequence = DOTween.Sequence();
        // The claw rises to 290 over 3 s with the loop sound playing, then settles back to 270
        // before the drop.
        sequence.Append(transform.DOLocalMoveY(290, 3));
        sequence.InsertCallback(0, () => EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(_grabberLoop, 1)));
        sequence.Append(transform.DOLocalMoveY(270, 0.2f));
        sequence.AppendCallback(() => EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent()));
        sequence.AppendCallback(PlayClawDropEgg);

        sequence.Play();
    }

    void PlayClawDropEgg()
    {
        Sequence sequence = DOTween.Sequence();

        sequence.AppendInterval(1);
        sequence.AppendCallback(() => 
        {
            EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberGrab, 1));
            _claw.sprite = _clawOpenSprite;
            // Index 1 is the first transform below the holder itself. This assumes the egg placed
            // in the descent callback is the holder's only child.
            GameObject egg = _eggHolder.GetComponentsInChildren<Transform>()[1].gameObject;

            // Keeping the world position leaves the egg where it appears on screen. Its local Y in
            // the new parent then eases to 55 over 0.15 s with an accelerating InExpo curve.
            egg.transform.SetParent(_moshlingView.GetEggHolder(), true);
        
            egg.transform.DOLocalMoveY(55, 0.15f)
                .SetEase(Ease.InExpo)
                .OnComplete(() => 
                {
                    EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _eggDrop, 1));
                    _animator.SetTrigger("CameraShake");
                });
        });
        // This is appended after the 1 s callback, so the claw rises while the egg falls.
        sequence.Append(transform.DOLocalMoveY(290, 2));
        sequence.AppendCallback(PlayClawExit);

        sequence.Play();
    }

    void PlayClawExit()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.InsertCallback(0, () => EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberEnd, 1)));
        sequence.Append(transform.DOLocalMoveX(30, 0.3f));
        // The claw moves right to 30, then off to x -600 over 1 s.
        sequence.Append(transform.DOLocalMoveX(-600, 1));

        float timeBetweenSegments = 0;
        for (int i = 0; i < _clawSegments.Length; i++)
        {
            // The angles grow with the index. Segment 0 stays at 0 degrees, while segment 3 goes
            // to -6, then 15, then 30 degrees.
            sequence.Insert(0 + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, -2 * i), 0.1f));
            sequence.Insert(0.3f + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, 5 * i), 0.1f));
            sequence.Insert(0.4f + timeBetweenSegments, _clawSegments[i].DORotate(new Vector3(0, 0, 10 * i), 0.25f));
            timeBetweenSegments += 0.1f;
        }

        sequence.InsertCallback(0.3f, () => EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _grabberStart, 1)));
        
        sequence.AppendCallback(() =>
        {
            _onComplete();

            // Destroy takes effect after the current frame's update, once _onComplete has already
            // returned.
            Destroy(gameObject);
        });

        sequence.Play();
    }
}
