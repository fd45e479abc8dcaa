/*
 * Animates the daily-reward wheel. initWheelSegments fills both rings of panels and fixes the
 * segment angle, which must happen before Spin. Spin speeds up through whole turns, then slows to
 * an angle chosen from the winning index. Meanwhile a coroutine samples the rotation every 0.06 s
 * to play a tick each time a segment passes. When it stops, the caller's callback runs and the
 * winning panels blink for about a second. Sounds go through the shared event manager.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WheelView : MonoBehaviour
{
    private const int SPIN_DIRECTION = -1;
    /// <summary>
    /// Spin-up goes 9 turns (3240°) in 2 s, and spin-down then adds 4 more turns.
    /// </summary>
    private const int SPIN_UP_TURNS = 9;
    private const float SPIN_UP_TIME  = 2f;
    private const int SPIN_DOWN_TURNS = 4;
    private const float SPIN_DOWN_TIME  = 7f;
    private const float RAND_SPIN_DOWN_TIME  = 3f;
    
    [SerializeField] private List<WheelPanelView> _normalPanelViews;

    [SerializeField] private List<WheelPanelView> _suscribersPanelViews;

    [SerializeField] private List<WheelLightBulbView> _lightBulbViews;
    
    [SerializeField]
    private GameObject _wheelRoot;
    
    [SerializeField]
    private GameObject _suscribersSection;

    [SerializeField] private GameObject _viewerLocked;

    [SerializeField] private MonstarsLockIcon _viewerLockedBadge;

    [SerializeField]
    private Animator _wheelAnimator;

    [Header("Audio")] [SerializeField] private AudioClip _spinUpSound;
    
    [SerializeField] private AudioClip _spinTick;

    [SerializeField] private AudioClip _stopSound;
    
    [SerializeField] private AudioClip _winSound;

    [SerializeField] private AudioClip _winBlinkSound;
    
    
    /// <summary>
    /// 360 divided by the panel count, for example 45° for 8 panels. GetStopAngle and the tick
    /// spacing both depend on it.
    /// </summary>
    private float _segmentAngle;

    private float _wheelAngle;
    
    /// <summary>
    /// The angle the rotation must fall to before the next tick sounds. It moves down one segment
    /// after each tick.
    /// </summary>
    private float _wheelAngleTick;
    
    private int _winningIndex;

    private Action _onWheelStop;

    private int _monstarUnlockLevel;

    public void initWheelSegments(List<WheelItemModel> normalWheelSegments, List<WheelItemModel> suscribersWheelSegments, int monstarUnlockLevel)
    {
        _monstarUnlockLevel = monstarUnlockLevel;
        
        // The normal panel count drives the loop. Both segment lists and the subscriber panel list
        // need at least that many entries.
        int segmentCount = _normalPanelViews.Count;
        
        for (int i = 0; i < segmentCount; i ++)
        {
            _normalPanelViews[i].init(normalWheelSegments[i],false);
            _suscribersPanelViews[i].init(suscribersWheelSegments[i],true);
        }
        
        _segmentAngle = 360f / segmentCount;
    }

    public void SuscriberViewer(bool isPlayerSuscriber)
    {
        _suscribersSection.SetActive(true);
        if (isPlayerSuscriber)
        {
            _viewerLocked.SetActive(false);
        }
        else
        {
            _viewerLockedBadge.Init(_monstarUnlockLevel);
            _viewerLocked.SetActive(true);
        }
    }
    
    public void SetLightsBulbs(int day)
    {
        // The bound is inclusive, so day 2 lights bulbs 0, 1 and 2. day must be less than the bulb
        // count.
        for (int i = 0; i <= day; i++)
        {
            _lightBulbViews[i].TurnLightOn();
        }
    }

    public void StartZoomInAnimation()
    {
        _wheelAnimator.SetTrigger("zoomIn");
    }
    
    public void StartUnlockAnimation()
    {
        _wheelAnimator.SetTrigger("playUnlock");
    }
    
    private void StartAnimationDuringSpin()
    {
        _wheelAnimator.SetTrigger("spinStarted");
    }
    
    private void StopAnimationAfterSpin()
    {
        _wheelAnimator.SetTrigger("spinEnded");
    }

    public void StartLeaveAnimation()
    {
        _wheelAnimator.SetTrigger("leave");
    }
    
    public void Spin(int winningIndex, Action onWheelStop)
    {
        StartAnimationDuringSpin();

        _winningIndex = winningIndex;
        _onWheelStop = onWheelStop;
        
        // The starting z is kept as the reference for tick tracking in OnSpinUpdate.
        _wheelAngle = _wheelRoot.transform.rotation.eulerAngles.z;
        _wheelAngleTick = _wheelAngle;

        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX,_spinUpSound));
        
        // A negative z target turns the wheel in that direction. FastBeyond360 keeps the full
        // turns instead of taking the shortest path. The end angle of −3240° is 0° modulo 360, and
        // InQuad makes the wheel accelerate.
        _wheelRoot.transform.DORotate(new Vector3(0,0,-((SPIN_UP_TURNS * 360f))), SPIN_UP_TIME,
            RotateMode.FastBeyond360).SetEase(Ease.InQuad).OnComplete(SpindDownToResult);


        // The tick coroutine runs until OnWheelStopped stops all coroutines.
        StartCoroutine(PlaySpinSound());
    }
    
    private void SpindDownToResult()
    {
        // The end angle is −(1440 − index × segmentAngle). For index 2 with 45° segments that is
        // −1350°, which rests at 90°. The duration is random between 4 and 10 s, and OutQuad slows
        // the wheel to a stop.
        _wheelRoot.transform.DORotate(new Vector3(0,0,-(((SPIN_DOWN_TURNS * 360f)) - GetStopAngle())), UnityEngine.Random.Range(4f,10f),
            RotateMode.FastBeyond360).SetEase(Ease.OutQuad).OnComplete(OnWheelStopped);
    }

    private float GetStopAngle()
    {
        return _winningIndex * _segmentAngle;
    }

    private IEnumerator PlaySpinSound()
    {
        while (true)
        {
            yield return new WaitForSeconds(.06f);
            OnSpinUpdate();
        }
    }

    /// <summary>
    /// eulerAngles.z stays in [0, 360) and falls as the wheel turns. A reading above the previous
    /// one means it wrapped past 0, so the threshold is lifted by 360 or reset to 360. For example,
    /// with 45° segments, a reading of 100 ticks and sets the threshold to 55. A wrap to 350 with
    /// threshold 5 resets it to 360, then ticks and sets it to 305.
    /// </summary>
    private void OnSpinUpdate()
    {
        if (_wheelRoot.transform.rotation.eulerAngles.z > _wheelAngle)
        {
            if (_wheelAngleTick < 0)
            {
                _wheelAngleTick = 360f + _wheelAngleTick;
            }
            else
            {
                _wheelAngleTick = 360f;
            }
        }

        _wheelAngle = _wheelRoot.transform.rotation.eulerAngles.z;

        if (_wheelAngle <= _wheelAngleTick)
        {
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX,_spinTick));
            _wheelAngleTick = _wheelAngle - _segmentAngle;
        }
    }

    private void OnWheelStopped()
    {
        // Stops the tick coroutine before the blink coroutines begin. Stopping after them would
        // cancel the blink too.
        StopAllCoroutines();
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX,_stopSound));
        StopAnimationAfterSpin();
        // The caller is notified when the wheel stops, while the blink is still starting.
        _onWheelStop.Invoke();
        StartCoroutine(BeginWinnerBlink());
    }

    /// <summary>
    /// Lets DoBlink run for about 1 s before StopBlink ends it.
    /// </summary>
    private IEnumerator BeginWinnerBlink()
    {
        StartCoroutine(DoBlink());
        yield return new WaitForSeconds(1f);
        StopBlink();
    }
    
    /// <summary>
    /// Each cycle shows the win tint for 0.15 s and normal color for 0.25 s. The loop ends only
    /// through StopAllCoroutines.
    /// </summary>
    private IEnumerator DoBlink()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _winSound));
        while (true)
        {
            _normalPanelViews[_winningIndex].SetPanelWinningPanel();
            _suscribersPanelViews[_winningIndex].SetPanelWinningPanel();
            yield return new WaitForSeconds(.15f);
            _normalPanelViews[_winningIndex].ResetPanelColor();
            _suscribersPanelViews[_winningIndex].ResetPanelColor();
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, _winBlinkSound));
            yield return new WaitForSeconds(.25f);
        }
    }
    
    private void StopBlink()
    {
        // StopAllCoroutines ends DoBlink at any point in its cycle. The colors are then reset so
        // the winning panels are never left tinted.
        StopAllCoroutines();
        _normalPanelViews[_winningIndex].ResetPanelColor();
        _suscribersPanelViews[_winningIndex].ResetPanelColor();
    }
}
