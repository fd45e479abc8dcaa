/*
 * Shows a moshling's mood above it as a meter whose needle swings to the happiness value, plus a
 * mood sound and, for a happy mood, a sun animation. Setup subscribes to happiness-increase events
 * and to the animator's OnHideMood event, matches sorting layers and vertical offset to the
 * moshling, points the needle at the current score and hides the display. ShowMood and the
 * increase handler both run ShowEmoshiView, which reveals the meter, rotates the needle and then
 * triggers the hide animation. The container is deactivated only when OnHideMood fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class EmoshiView : MonoBehaviour
{
    [SerializeField] private GameObject _emoshiContainer;
    [SerializeField] private GameObject _emoshiMarker;
    [SerializeField] private Animator _animatorMeterView;
    [SerializeField] private Animator _animatorMeterCounter;
    [SerializeField] protected AnimationEventReciever _eventReciever;
    [SerializeField] private Text _pointsAmount;
    [SerializeField] private EmoshiSunBakedAnim _sun;

    [Header("Audio")]
    [SerializeField] private AudioClip[] _changedToHappy;
    [SerializeField] private AudioClip[] _changedToSad;
    
    [Header("Sprites")]
    [SerializeField] private SpriteRenderer _happinessMarkerSprite;
    [SerializeField] private SpriteRenderer _happinessMeterSprite;

    private const float DEFAULT_MOSHLING_OFFSEY_Y = 141.4687f;
    private const float METER_DISPLAY_TIME = 2.2f;
    private const float METER_MAX_ANGLE = 32.1f;
    
    private HappinessIncreasedEventListener _happinessIncreasedEventListener;
    
    /// <summary>
    /// Must run before ShowMood is called or increase events arrive; OnDestroy removes both
    /// subscriptions.
    /// </summary>
    public void Setup(MoshlingView moshlingView)
    {
        _happinessIncreasedEventListener = new HappinessIncreasedEventListener(OnHappinessIncreased);
        Singleton<EventManager>.Instance.AddListener(
            _happinessIncreasedEventListener, typeof(HappinessIncreasedEvent).FullName);
        _eventReciever.AddEventListener("OnHideMood", OnHideMood);

        SetLayersPostion(moshlingView);
        
        SetOffSetCorrection(moshlingView);
        
        MeterAnimateIn();
        
        _emoshiContainer.SetActive(false);
    }

    /// <summary>
    /// The sun sits one order behind the moshling, the meter one order above it and the marker two
    /// above, so the needle draws over the meter.
    /// </summary>
    private void SetLayersPostion(MoshlingView moshlingView)
    {
        var layerName = moshlingView.GetLayerName();
        var layerId = moshlingView.GetLayerID();

        _happinessMeterSprite.sortingLayerName = layerName;
        _happinessMarkerSprite.sortingLayerName = layerName;
        _happinessMeterSprite.sortingOrder = layerId + 1;
        _happinessMarkerSprite.sortingOrder = layerId + 2;

        _sun.SetLayersPosition(layerName, layerId - 1);
    }

    /// <summary>
    /// Places the view relative to the moshling's pivot: a pivot offset of 100 gives a local Y of
    /// -(141.4687 - 100) = -41.4687.
    /// </summary>
    private void SetOffSetCorrection(MoshlingView moshlingView)
    {
        float offSet = moshlingView.GetPivotOffsetY();

        base.gameObject.transform.SetLocalY(-(DEFAULT_MOSHLING_OFFSEY_Y - offSet));
    }

    private void OnDestroy()
    {
        Singleton<EventManager>.Instance.DetachListener(
            _happinessIncreasedEventListener, typeof(HappinessIncreasedEvent).FullName);
        _eventReciever.RemoveAllListeners();
    }
    
    public void ShowMood(float delay = 0.5f)
    {
        // Reads the static score, so no model instance is needed.
        ShowMood(delay, MoshlingHappinessModel.CurrentHappiness);
    }

    public void ShowMood(float delay, int newHappinessValue)
    {
        _emoshiContainer.SetActive(true);
        
        StartCoroutine(ShowEmoshiView(delay, newHappinessValue));
    }

    private void MeterAnimateIn()
    {
        _emoshiMarker.transform.localRotation =
            Quaternion.Euler(new Vector3(0, 0, GetMeterAngle(MoshlingHappinessModel.CurrentHappiness)));
    }

    /// <summary>
    /// The mood is read once when the coroutine starts, before the delay. After Show, the needle
    /// waits 0.7 s and then rotates over 1 s, and Hide is triggered 2.2 s after the rotation
    /// starts.
    /// </summary>
    private IEnumerator ShowEmoshiView(float delay, int happinessValue)
    {
        MoshlingMood mood = MoshlingHappinessModel.currentMood;
        yield return new WaitForSeconds(delay);
        
        PlaySound(mood);
        PlaySunAnimation(mood);
        _animatorMeterView.SetTrigger("Show");

        yield return new WaitForSeconds(0.7f);
        _emoshiMarker.transform.DOLocalRotate(new Vector3(0, 0, GetMeterAngle(happinessValue)), 1f);
        yield return new WaitForSeconds(METER_DISPLAY_TIME);
        
        _animatorMeterView.SetTrigger("Hide");
    }

    #region METER BEHAVIOUR

    /// <summary>
    /// Maps 0..MaxHappiness linearly onto +32.1..-32.1 degrees around z and clamps values outside
    /// that range: 0 gives 32.1, 50 out of 100 gives 0, and 100 gives -32.1.
    /// </summary>
    private float GetMeterAngle(int happinessValue)
    {
        float percent = (float)happinessValue / (float)MoshlingHappinessModel.MaxHappiness;

        if (percent > 1)
        {
            percent = 1;
        }
        
        if (percent < 0)
        {
            percent = 0;
        }
        
        return -((METER_MAX_ANGLE * 2) * percent - METER_MAX_ANGLE);
    }

    /// <summary>
    /// Interrupts any display in progress and snaps the needle to the score before the increase.
    /// The needle then animates to score plus amount, because the model raises this event before it
    /// adds the amount. The "+amount" counter appears 0.7 s later.
    /// </summary>
    private void OnHappinessIncreased(int amount)
    {
        Reset();
        MeterAnimateIn();
        
        StartCoroutine(ShowHappinessIncreasedAmount(amount, 0.7f));
        ShowMood(0.5f, MoshlingHappinessModel.CurrentHappiness + amount);
    }

    private IEnumerator ShowHappinessIncreasedAmount(int amount, float delay)
    {
        _pointsAmount.text = "+" + amount;
        yield return new WaitForSeconds(delay);
        _animatorMeterCounter.SetTrigger("Show");
    }

    #endregion

    #region SOUND / ANIM
    /// <summary>
    /// Any mood other than SAD plays a happy clip.
    /// </summary>
    private void PlaySound(MoshlingMood mood)
    {
        AudioClip sound = null;

        if (mood == MoshlingMood.SAD)
        {
            sound = _changedToSad.RandomValue();
        }
        else
        {
            sound = _changedToHappy.RandomValue();
        }
        Singleton<EventManager>.Instance.TriggerEvent(new MoshlingAudioEvent(sound));
    }

    private void PlaySunAnimation(MoshlingMood mood)
    {
        if (mood == MoshlingMood.HAPPY)
        {
            _sun.Play(false);
        }
    }
    
    #endregion

    #region Event Handling

    private void OnHideMood()
    {
        _emoshiContainer.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Cancels queued coroutines, including a pending counter or Hide, and clears stale Show and
    /// Hide triggers so that only Reset is pending on the animator.
    /// </summary>
    private void Reset()
    {
        StopAllCoroutines();
        _animatorMeterView.ResetTrigger("Show");
        _animatorMeterView.ResetTrigger("Hide");
        _animatorMeterView.SetTrigger("Reset");
    }
}
