/*
 * Plays a baked GAF animation and reports completion through a one-shot callback. Awake subscribes
 * to the clip's stop notification and hides the object. Play restarts from frame 0 and shows the
 * object, and Complete forces the same finish path early.
 */
using System;
using GAF.Core;
using GAFInternal.Core;
using UnityEngine;

public class IceCreamRox : MonoBehaviour
{
    private GAFBakedMovieClip       _movieClip;
    private Action                  _onCompleteCallback;

    private void Awake()
    {
        _movieClip = GetComponent<GAFBakedMovieClip>();
        _movieClip.on_stop_play += OnAnimationCompleted;
        gameObject.SetActive(false);
    }

    public void Play(Action onCompleteCallback)
    {
        _onCompleteCallback = onCompleteCallback;
        _movieClip.gotoAndPlay(0);
        gameObject.SetActive(true);
    }

    public void Complete()
    {
        OnAnimationCompleted(null);
    }

    /// <summary>
    /// The null check makes completion fire once; a later stop or Complete call, after the callback
    /// is cleared, does nothing.
    /// </summary>
    private void OnAnimationCompleted(IGAFMovieClip clip)
    {
        if (_onCompleteCallback != null)
        {
            gameObject.SetActive(false);
            _onCompleteCallback();
            _onCompleteCallback = null;
        }
    }
}
