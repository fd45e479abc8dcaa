/*
 * Applies a random colour from the table to the moshling's clip every half second, with a looping
 * disco sound, until reset restores white and stops the loop.
 */
using System.Collections;
using DG.Tweening;
using GAF;
using GAF.Core;
using UnityEngine;

public class DiscoPotion : AbstractPotion
{
    private readonly Color[] _colors =
    {
        Color.red, Color.blue, Color.green, Color.yellow, Color.magenta, Color.gray, new Color(0.54f, 0.16f, 0.88f), new Color(0.49f, 1f, 0.83f), new Color(1f, 0.64f, 0f),
        new Color(0.85f, 0.43f, 0.83f), new Color(0.6f, 0.8f, 0.19f), new Color(0.69f, 0.87f, 0.9f), new Color(0.93f, 0.86f, 0.5f)
    };

    private GAFBakedMovieClip _clip;
    private IEnumerator _coroutine;
    private AudioClip _discoClip;

    protected override void ResetEffects(TweenCallback onComplete)
    {
        // _coroutine always holds the most recently started ChangeColour, so stopping it ends the
        // chain.
        _wanderingMoshling.StopCoroutine(_coroutine);
        _clip.setColorAndOffset(Color.white, Vector4.zero);
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
        onComplete();
    }

    public override void ApplyEffects()
    {
        _clip = _wanderingMoshling.GetComponentInChildren<GAFBakedMovieClip>();
        _wanderingMoshling.StartCoroutine(_coroutine = ChangeColour());
        
        _discoClip = Singleton<AssetBundleLibrary>.Instance.LoadSound(AssetBundleType.SCENES,
            "shared_treehouse", "Disco");

        EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(_discoClip, 1));
    }

    /// <summary>
    /// Each run waits 0.5 s, applies a colour, then starts a fresh copy of itself and stores it in
    /// _coroutine, which is how the loop continues.
    /// </summary>
    private IEnumerator ChangeColour()
    {
        yield return new WaitForSeconds(0.5f);
        _clip.setColorAndOffset(_colors.RandomValue(), Vector4.zero);
        _wanderingMoshling.StartCoroutine(_coroutine = ChangeColour());
    }
}
