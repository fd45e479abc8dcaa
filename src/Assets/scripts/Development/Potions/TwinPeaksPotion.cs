/*
 * Plays the moshling's GAF idle animation backwards by stepping frames by hand. ApplyEffects
 * switches the moshling to idle and calls SetupPlaybackParameters, which fills the shared frame
 * fields and sets _playing. It then starts ManualPlayGAFAnimation, which moves back one frame per
 * frame interval and starts a fresh copy of itself on the moshling while _playing stays true.
 * ResetEffects clears _playing, so the chain stops after its current step.
 */
using GAF.Core;
using System;
using System.Collections;
using UnityEngine;

public class TwinPeaksPotion : AbstractPotion
{
    private GAFBakedMovieClip _movieClip = null;
    private MoshlingView _moshling = null;
    private GAFInternal.Data.GAFSequenceData _sequence;
    private uint _reverseFramerate = 0;
    private uint _firstFrame = 0;
    private uint _lastFrame = 0;
    private uint _currentFrame = 0;
    private float _frameTime = 0;

    private bool _playing = false;
    Action _stopPlayOverride = null;


    protected override void ResetEffects(DG.Tweening.TweenCallback onComplete)
    {
        _playing = false;
        onComplete.Invoke();
    }

    public override void ApplyEffects()
    {
        _moshling = _wanderingMoshling.GetComponentInChildren<MoshlingView>();
        _moshling.ChangeAnimation(MoshlingAnimation.IDLE);
        _movieClip = _moshling.GetComponent<GAFBakedMovieClip>();
        SetupPlaybackParameters("idle");
        _moshling.StartCoroutine(ManualPlayGAFAnimation());
        _moshling.PlayTapAnimation(() => {},0.7f);
    }

    private void SetupPlaybackParameters(string sequenceName)
    {
        _reverseFramerate = _movieClip.settings.targetFPS;
        _movieClip.setSequence(sequenceName, false);
        _sequence = _movieClip.currentSequence;
        _firstFrame = _sequence.startFrame;
        _lastFrame = _sequence.endFrame;
        _currentFrame = _lastFrame;
        // Seconds per frame from the clip's target rate, e.g. 30 fps gives about 0.033 s between
        // backward steps.
        _frameTime = 1f / _reverseFramerate;
        // Playback starts on the last frame so it can count down toward _firstFrame.
        _movieClip.gotoAndStop(_lastFrame);
        _playing = true;
    }

    private IEnumerator ManualPlayGAFAnimation()
    {
        // If something else changed the clip's sequence, the frame range is rebuilt for the new
        // sequence so the countdown stays inside it.
        if (_sequence.name != _movieClip.currentSequence.name)
        {
            _sequence = _movieClip.currentSequence;
            SetupPlaybackParameters(_sequence.name);
        }

        yield return new WaitForSeconds(_frameTime);
        _currentFrame--;
        _movieClip.gotoAndStop(_currentFrame);

        // On reaching the first frame, playback wraps to the last frame. A finished "tap" sequence
        // drops back to idle first.
        if (_currentFrame <= _firstFrame)
        {
            if (_sequence.name == "tap")
            {
                _moshling.ChangeAnimation(MoshlingAnimation.IDLE);
                SetupPlaybackParameters("idle");
            }

            _currentFrame = _lastFrame;
        }

        yield return new WaitForEndOfFrame();

        if (_playing)
        {
            _moshling.StartCoroutine(ManualPlayGAFAnimation());
        }
    }
}
