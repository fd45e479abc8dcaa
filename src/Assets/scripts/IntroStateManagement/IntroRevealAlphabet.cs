/*
 * Spells a name one letter at a time, loading each letter from the ALPHABET asset bundles, then
 * lays the whole name out centred near the top of the screen. Prepare loads the first letter's
 * bundle and reports ready. StartAnimation plays that letter while the next bundle loads, and
 * TryAndShowNextLetter moves on only when both the current animation and the next bundle are done,
 * so loading overlaps playback. After the last letter, every letter is moved to the name holder
 * and aligned, and then the completion callback runs. _currentLetterIndex ties _name, the created
 * _letters and the bundle loads together.
 */
using DG.Tweening;
using GAF.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class IntroRevealAlphabet : MonoBehaviour
{
    [SerializeField] private Transform _moshlingNameHolder;
    [SerializeField] private Transform _letterHolder;

    private List<GAFBakedMovieClip> _letters = new List<GAFBakedMovieClip>();

    private const string LETTER_PREFAB_PATH = "MoshiLetters/MoshiAlphabet{0}/MoshiAlphabet{0}_baked";
    private const string LETTER_AUDIO_PATH = "MoshiLetters/MoshiAlphabet{0}/{1}";
    private const string LETTER_GO_NAME = "moshialphabet{0}";

    private bool _letterBundleLoaded;
    private bool _letterAnimationCompleted;
    private int _currentLetterIndex;
    private string _name;
    private AssetBundleManager _assetBundleManager;
    private Action _onComplete;

    /// <summary>
    /// The name must not be empty, since its first character is read at once.
    /// </summary>
    public void Prepare(string name, AssetBundleManager assetBundleManager, Action onReady, Action onComplete)
    {
        _name = name;
        _assetBundleManager = assetBundleManager;
        _onComplete = onComplete;

        LoadLetterBundle(name[0], onReady);
    }

    public void StartAnimation()
    {
        _letterHolder.localScale = Vector3.zero;
        AnimateNextLetter();

        // A single-letter name has no further bundle to load, so the flag is set directly.
        if (_name.Length > 1)
        {
            LoadLetterBundle(_name[1], OnLetterBundleLoaded);
        }
        else
        {
            _letterBundleLoaded = true;
        }
    }

    private void LoadLetterBundle(char letter, Action onBundleLoaded)
    {
        _letterBundleLoaded = false;
        _assetBundleManager.LoadIndividualBundle(AssetBundleType.ALPHABET, string.Format(LETTER_GO_NAME, letter), onBundleLoaded);
    }

    private void OnLetterBundleLoaded()
    {
        _letterBundleLoaded = true;
        TryAndShowNextLetter();
    }

    private void OnLetterAnimationComplete()
    {
        _letterAnimationCompleted = true;
        TryAndShowNextLetter();
    }

    /// <summary>
    /// Called from both the bundle-load and the animation callbacks; whichever arrives second
    /// advances to the next letter.
    /// </summary>
    private void TryAndShowNextLetter()
    {
        if (_letterBundleLoaded && _letterAnimationCompleted)
        {
            _letterAnimationCompleted = false;

            // _letters gains one entry for each animated letter, so index _currentLetterIndex is
            // the letter just shown.
            _letters[_currentLetterIndex].gameObject.SetActive(false);
            _currentLetterIndex++;

            if (_currentLetterIndex < _name.Length)
            {
                AnimateNextLetter();

                // Starts loading the bundle for the letter after the one now animating; for
                // example, in a five-letter name, showing index 2 loads index 3.
                if (_currentLetterIndex + 1 < _name.Length)
                {
                    _letterBundleLoaded = false;
                    LoadLetterBundle(_name[_currentLetterIndex + 1], OnLetterBundleLoaded);
                }
            }
            else
            {
                ShowFullMoshlingName();
                _onComplete.Invoke();
            }
        }
    }

    private void AnimateNextLetter()
    {
        Sequence letterSequence = DOTween.Sequence();
        char letter = _name[_currentLetterIndex];

        CreateLetter(letter);
        AudioClip letterAudioClip = LoadLetterAudioClip(letter);

        letterSequence.Append(_letterHolder.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack));
        letterSequence.AppendCallback(() => Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, letterAudioClip, 1.0f)));
        // Holds the letter at full size for the length of its sound before shrinking it.
        letterSequence.AppendInterval(letterAudioClip.length);
        letterSequence.Append(_letterHolder.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
        letterSequence.AppendCallback(OnLetterAnimationComplete);

        letterSequence.Play();
    }

    private AudioClip LoadLetterAudioClip(char letter)
    {
        // Maps letters to 1 through 26: 'A' (65) gives 1, and 'm' becomes 'M' (77) and gives 13.
        // The number is padded to three digits, so 3 gives 01-003 and 13 gives 01-013.
        int letterIndex = char.ToUpper(letter) - 64;
        string audioClipName;

        if (letterIndex < 10)
        {
            audioClipName = string.Format("01-00{0}", letterIndex);
        }
        else
        {
            audioClipName = string.Format("01-0{0}", letterIndex);
        }

        string letterBundleName = string.Format(LETTER_GO_NAME, letter).ToLower();

        return Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.ALPHABET, letterBundleName, audioClipName);
    }

    private void CreateLetter(char letter)
    {
        string assetName = "";

        assetName = string.Format(LETTER_GO_NAME, letter).ToLower();

        string bundleName = string.Format("{0}_baked", assetName).ToLower();

        GameObject go = Instantiate(Singleton<AssetBundleLibrary>.Instance.LoadGameObject(AssetBundleType.ALPHABET, assetName, bundleName));
        _letters.Add(go.GetComponent<GAFBakedMovieClip>());
        _letters[_letters.Count - 1].settings.spriteLayerName = "Midground";
        go.transform.SetParent(_letterHolder, false);
        // Moving by the negated collider offset puts the collider's centre on the holder's origin.
        go.transform.localPosition = -go.GetComponent<BoxCollider2D>().offset;
        go.AddComponent<GAFAssetBundleLoader>().Setup(Singleton<AssetBundleLibrary>.Instance.GetBundle(AssetBundleType.ALPHABET, assetName), assetName);
    }

    private void ShowFullMoshlingName()
    {
        for (int i = 0; i < _name.Length; i++)
        {
            _letters[i].transform.SetParent(_moshlingNameHolder, false);
            _letters[i].gameObject.SetActive(true);
            _letters[i].settings.pivotOffset = new Vector2(0, _letters[i].settings.pivotOffset.y);
            _letters[i].reload();
        }

        AlignLetters();
    }

    private void AlignLetters()
    {
        // orthographicSize is half the view height, so orthographicSize * width / height is half
        // the view width, and 1.9 times that is 95% of the full width; letters are spaced by 2% of
        // this.
        float idealSize =  1.9f * ((Camera.main.orthographicSize * Screen.width) / Screen.height);

        MeshRenderer[] letters = _moshlingNameHolder.GetComponentsInChildren<MeshRenderer>();
        float letterStartPositionX = 0;
        float letterSpacing = idealSize * 0.02f;

        for (int i = 0; i < letters.Length; i++)
        {
            letters[i].transform.localScale = Vector3.one * 0.01f;
            letters[i].transform.localPosition = new Vector2(letterStartPositionX, 0);
            // Letters are laid out left to right at 1% scale, each one starting after the previous
            // collider's width plus the spacing.
            letterStartPositionX += (letters[i].GetComponent<BoxCollider2D>().bounds.size.x) + letterSpacing;
        }

        var firstLetter = letters[0].gameObject.GetComponent<BoxCollider2D>().bounds;
        var lastLetter = letters[letters.Length - 1].gameObject.GetComponent<BoxCollider2D>().bounds;
        // The width spans from the left edge of the first letter's bounds to the right edge of the
        // last letter's bounds.
        var width = lastLetter.center.x + lastLetter.extents.x - (firstLetter.center.x - firstLetter.extents.x);
        var verticalPosition = Camera.main.ViewportToWorldPoint(new Vector2(0, 0.8f)).y;

        float scaleFactor = 1.0f;
        // Example: a width of 12 against an idealSize of 9.5 gives a scaleFactor of about 0.79,
        // and the holder's x becomes about -4.75, which centres the name.
        if (width > idealSize) //Scale it down if width is bigger than acceptable
        {
            scaleFactor = idealSize / width;
            _moshlingNameHolder.transform.localScale = Vector3.one * scaleFactor;
        }

        float halfTotalWidth = width / 2.0f;
        // The y value is the world height at 80% of the viewport, used here as the holder's local
        // position.
        _moshlingNameHolder.transform.localPosition = new Vector3(scaleFactor * -halfTotalWidth, verticalPosition, 0);
    }

    public void HideLetters()
    {
        _moshlingNameHolder.gameObject.SetActive(false);
    }
}
