/*
 * Bootstrap step that initialises DOTween without tween recycling, with safe mode and error-only
 * logs, then completes at once.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class TweenComponent : IBootstrapComponent
{
    public void Init( Action OnComplete, Action<string> OnError )
    {
        Debug.Log( "[TweenComponent] Init" );
        DOTween.Init( false, true, LogBehaviour.ErrorsOnly );
        OnComplete.Invoke();
    }
}
