/*
 * Runs a timed potion effect on one wandering moshling: Setup stores the moshling, arms a frame
 * countdown and applies the subclass effect, and UpdateEffects undoes it when the countdown hits
 * zero. Every ending passes through ResetEffects into HandleResetComplete, which marks the potion
 * expired.
 */
using DG.Tweening;
using UnityEngine.Events;
using Tutorials;

public abstract class AbstractPotion
{
    public bool expired { get; private set; }

    protected WanderingMoshlingController _wanderingMoshling;
    private int _effectTimer;
    private TweenCallback _onComplete;
    private bool _forcedExpire;

    public virtual void Setup(WanderingMoshlingController wanderingMoshling)
    {
        _effectTimer = 1800; //30 seconds at 60Hz
        _wanderingMoshling = wanderingMoshling;
        
        ApplyEffects();
    }

    /// <summary>
    /// Zeroing the timer after the reset stops later UpdateEffects calls from reaching zero again;
    /// with no time left, onComplete runs at once.
    /// </summary>
    public void Reset(TweenCallback onComplete)
    {
        if (_effectTimer > 0)
        {
            _onComplete = onComplete;
            ResetEffects(HandleResetComplete);
            _effectTimer = 0;
        }
        else
        {
            onComplete();
        }
    }

    public virtual void ForceReset()
    {
        _effectTimer = 1;
        _forcedExpire = true;
        
        ResetEffects(HandleResetComplete);        
    }

    public virtual void UpdateEffects()
    {
        this._effectTimer--;
        if (_effectTimer == 0)
        {
            ResetEffects(HandleResetComplete);
        }
    }

    private void HandleResetComplete()
    {
        expired = true;
        if (_onComplete != null)
        {
            _onComplete();
            _onComplete = null;
        }

        // Forced endings skip the tutorial notice.
        if (_forcedExpire == false)
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_potion_finished"));
        }
    }

    protected abstract void ResetEffects(TweenCallback onComplete);
    public abstract void ApplyEffects();
}
