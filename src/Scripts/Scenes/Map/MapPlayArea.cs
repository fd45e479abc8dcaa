/*
 * Runs the map's entry sequence: a whiteout that fades away, an animator zoom into the map,
 * ambient music, and the settings button and map sound effects that appear with the zoom. Start
 * puts everything in its hidden state. Setup must run before SetupEggHacthTimer, because it stores
 * the egg inventory. ShowPlayArea or ShowPlayAreaWithAnimation then reveals the map. Destroying
 * the area stops any looping sound effects.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class MapPlayArea : MonoBehaviour
{
    [Header("IntroAnimation")]
    [SerializeField] SpriteRenderer _whiteoutImage;
    [SerializeField] Animator _animator;
    [SerializeField] AnimationEventReciever _animationEventReciever;
    [SerializeField] GameObject _settingsButton;
    [SerializeField] MapHomeButton _mapHomeButton;
    [SerializeField] EggHatchTimer _eggHatchTimer;
    [Header("Audio")]
    [SerializeField] AudioClip _ambience;
    [SerializeField] GameObject _mapSoundEffects;
    EggInventory _eggInventory;
    
    void Start()
    {
        Debug.Log("[MapPlayArea] Start ");
        PlayMapSoundEffects(false);
        _settingsButton.SetActive(false);
        _whiteoutImage.gameObject.SetActive(true);
        _animator.enabled = true;
    }

    public void PlayMapSoundEffects(bool value)
    {
        _mapSoundEffects.SetActive(value);
    }

    void OnDestroy()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }

    public void Setup(EggInventory eggInventory)
    {
        Debug.Log("[MapPlayArea] Start ");
        _eggInventory = eggInventory;
        _mapHomeButton.LoadHomeColourSprite();
        _eggHatchTimer.Init(eggInventory);
    }

    public void SetupEggHacthTimer(bool isOnline)
    {
        // _eggInventory is null until Setup runs; the timer shows only when online and a daily egg
        // is present.
        if (isOnline && _eggInventory.HasDailyEgg)
        {
            _eggHatchTimer.ShowTimer(true);
        }
        else
        {
            _eggHatchTimer.ShowTimer(false);
        }
    }

    public void ShowPlayArea(Action onAnimationComplete)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _ambience, 0.7f));
        // The fade and the instant zoom start together, so onAnimationComplete fires after the 0.6
        // s fade, not after the zoom.
        FadeWhiteout(onAnimationComplete);
        SkipZoomAnimation();
    }

    void SkipZoomAnimation()
    {
        Debug.Log("[MapPlayArea] SkipZoomAnimation");
        _animationEventReciever.AddEventListener("ZoomComplete", () =>
        {
            // Listeners are removed first so the event cannot run this handler twice, then the
            // animator is switched off once the zoom completes.
            _animationEventReciever.RemoveAllListeners();
            _animator.enabled = false;
        });
        // Resetting before setting clears any ZoomInInstant trigger left pending from earlier.
        _animator.ResetTrigger("ZoomInInstant");
        _animator.SetTrigger("ZoomInInstant");
        PlayMapSoundEffects(true);
        _settingsButton.SetActive(true);
    }

    public void ShowPlayAreaWithAnimation(Action onAnimationComplete)
    {
        Debug.Log("[MapPlayArea] ShowPlayAreaWithAnimation");
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, _ambience, 0.7f));
        // Here the zoom starts only after the fade finishes, and the caller is notified when the
        // animation reports ZoomComplete.
        FadeWhiteout(() => 
        {
            PlayZoomAnimation(onAnimationComplete);     
        });
        
    }

    void PlayZoomAnimation(Action onAnimationComplete)
    {
        Debug.Log("[MapPlayArea] PlayZoomAnimation");
        _animationEventReciever.AddEventListener("ZoomComplete", () => 
        {
            _animationEventReciever.RemoveAllListeners();
            _settingsButton.SetActive(true);
            PlayMapSoundEffects(true);
            onAnimationComplete();
            _animator.enabled = false;
        });
        _animator.SetTrigger("ZoomIn");
    }

    void FadeWhiteout(Action onComplete)
    {
        _whiteoutImage.DOFade(0.0f,0.6f).OnComplete(() => 
        {
            _whiteoutImage.gameObject.SetActive(false);
            // A null callback is allowed; the whiteout is hidden either way once it has faded.
            if(onComplete != null)
            {
                onComplete();
            }
        });
    }
}
