/*
 * Drives a timer display from a remaining-time fraction. It sets the fill image, feeds the
 * animator's TimeRemaining parameter, and plays an alarm sound once the value drops below 0.05.
 * _playingAlarm limits the alarm to one play until Stop resets it.
 */
using UnityEngine;
using UnityEngine.UI;

public class IceCreamTimerView : MonoBehaviour
{
    [SerializeField]
    protected Image                         _timerFillImage;
    [SerializeField]
    protected Image                         _backgroundImage;
    [SerializeField]
    protected Animator                      _animator;

    private bool                            _playingAlarm;

    public virtual void UpdateTimer(float timeRemaining)
    {
        _timerFillImage.fillAmount = timeRemaining;
        _animator.SetFloat("TimeRemaining", timeRemaining);

        // Example: values of 0.04 and then 0.03 trigger the sound only on the first call, because
        // PlayAlarmSound sets the flag.
        if(timeRemaining < 0.05f && !_playingAlarm)
        {
            PlayAlarmSound();
        }
    }

    public virtual void Stop()
    {
        // Feeds the animator a full timer value and rearms the alarm for the next run.
        _animator.SetFloat("TimeRemaining", 1.0f);
        _playingAlarm = false;
    }

    public void PlayAlarmSound()
    {
        AudioClip audioClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES,"shared_icecream","TimeAlarm");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip, 1.0f));
        _playingAlarm = true;
    }
}
