/*
 * Shows a looping loading animation: a bulge slides along a pipe, and after each pass the pipe
 * turns to the next of three angles and the background takes a random colour, until Hide is
 * called. Setup must run first to store the two callbacks and the bulge's start position. Show,
 * run as a coroutine, activates the object, unloads unused assets, starts the loop and reports
 * that the screen is in place. Hide only clears _loading, so the screen is removed, and the
 * removal callback runs, when the current pass ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class IntroLoadingScreenView : MonoBehaviour
{
    [SerializeField]
    private Transform _pipe = default;
    [SerializeField]
    private Transform _bulge = default;
    [SerializeField]
    private Image _background = default;
    [SerializeField]
    private Color[] _backgroundColours = default;
    [SerializeField]
    [Range(0, 9)]
    private int _testColor = default;

    [Header("Audio")]
    [SerializeField]
    private AudioClip _pipeAudioClip = default;
    [SerializeField]
    private AudioClip _talkingAudioClip = default;

    private bool _loading;

    private Action _onLoadingScreenInPlace;
    private Action _onLoadingScreenRemoved;
    private Vector3 _startPosition;
    /// <summary>
    /// Pipe angles in degrees, used in turn and wrapped back to the start.
    /// </summary>
    private int[] _rotation = { 90, 180, 0 };
    private int _rotationIndex;

    /// <summary>
    /// With ExecuteInEditMode, this previews _testColor in the editor when not playing and does
    /// nothing at runtime.
    /// </summary>
    private void Update()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            SetBackgroundColor(_testColor);
        }
    }

    public void Setup(Action onLoadingScreenInPlace, Action onLoadingScreenRemoved)
    {
        _onLoadingScreenInPlace = onLoadingScreenInPlace;
        _onLoadingScreenRemoved = onLoadingScreenRemoved;
        _startPosition = _bulge.localPosition;
    }

    public IEnumerator Show()
    {
        _loading = true;
        gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        Resources.UnloadUnusedAssets();
        PlayProgressAnimation();

        _onLoadingScreenInPlace.Invoke();
    }

    public void Hide()
    {
        _loading = false;
    }

    private void SetBackgroundColor(int colourIndex)
    {
        _background.color = _backgroundColours[colourIndex];
    }

    private void PlayProgressAnimation()
    {
        if (_loading)
        {
            // Each pass moves the bulge to local x 476 over 0.8 s, and its completion restarts the
            // loop, so _loading is checked only between passes.
            _bulge
            .DOLocalMoveX(476, 0.8f).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                SwitchToNewPipe();
            });
        }
        else
        {
            RemoveLoadingScreen();
        }
    }

    private void SwitchToNewPipe()
    {
        // Wraps after the third angle, so passes use 90, 180, 0, 90 and so on.
        if (_rotationIndex >= _rotation.Length)
        {
            _rotationIndex = 0;
        }

        _pipe.eulerAngles = new Vector3(0, 0, _rotation[_rotationIndex]);
        _bulge.localPosition = _startPosition;


        // The int overload of Random.Range excludes its upper bound, so any index in the colour
        // array can be chosen.
        SetBackgroundColor(UnityEngine.Random.Range(0, _backgroundColours.Length));

        PlayProgressAnimation();

        _rotationIndex++;
    }

    private void RemoveLoadingScreen()
    {
        gameObject.SetActive(false);

        _onLoadingScreenRemoved.Invoke();
    }
}
