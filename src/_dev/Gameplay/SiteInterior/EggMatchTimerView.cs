/*
 * Timer bar for egg-match modes: it fills to the fraction of time left, drives the animator's
 * TimeRemaining parameter, flashes bonus seconds and plays an alarm once when time nearly runs
 * out.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EggMatchTimerView : MonoBehaviour
{
    [SerializeField] protected Image _timerFillImage;
    [SerializeField] protected Image _backgroundImage;
    [SerializeField] protected Animator _animator;
    [SerializeField] protected Text _secondsText;
    private bool _playingAlarm;

    public void AddSeconds(int amount)
    {
        // Shows text such as "+3s", punches its scale for 1 s and hides it when the tween
        // completes.
        _secondsText.text = "+" + amount + "s";
        _secondsText.gameObject.SetActive(true);
        _secondsText.rectTransform.DOPunchScale(new Vector3(.5f, .5f, .5f), 1f, 2, 1).OnComplete(
            () =>
            {
                _secondsText.gameObject.SetActive(false);
            });
    }

    public virtual void UpdateTimer(float timeRemaining)
    {
        _timerFillImage.fillAmount = timeRemaining;

        _animator.SetFloat("TimeRemaining", timeRemaining);

        // The alarm fires once below 5% remaining, which is 1.5 s of a 30 s round; Stop re-arms
        // it.
        if (timeRemaining < 0.05f && !_playingAlarm)
        {
            PlayAlarmSound();
        }
    }
    
    public virtual void Stop()
    {
        _animator.SetFloat("TimeRemaining", 1);
        _playingAlarm = false;
    }
    
    public void PlayAlarmSound()
    {
        _playingAlarm = true;
        AudioClip alarmSound = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES,
            "shared_eggmatch", "TimeAlarm");
        Singleton<EventManager>.Instance.TriggerEvent(
            new PlayAudioEvent(AudioEventTypeEnum.SFX, alarmSound, 1));
    }
}
