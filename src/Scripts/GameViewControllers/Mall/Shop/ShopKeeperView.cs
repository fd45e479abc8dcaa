/*
 * Animates the shopkeeper talking: each phrase swaps idle for the talk sequence at a frame rate
 * fitted to the audio, plays the sound, and restores idle and the saved rate when the clip stops.
 */
using System.Collections;
using UnityEngine;
using GAF.Core;
using GAFInternal.Core;

public class ShopKeeperView : MonoBehaviour 
{
    [SerializeField] private GAFBakedMovieClip _shopKeeperMovieClip;
    [SerializeField] private AudioClip[] _phrases;
    [SerializeField] private AudioClip _welcomePhrase;

    /// <summary>
    /// Captured by PlayWelcomeAnim; the frame-rate maths and the restore both use it.
    /// </summary>
    private uint _defaultFPS;
 
    private void OnMouseDown()
    {
        Talk(_welcomePhrase);
    }

    public IEnumerator PlayWelcomeAnim()
    {
        yield return new WaitForSeconds(0.5f);
        _defaultFPS = _shopKeeperMovieClip.settings.targetFPS;
        Talk(_welcomePhrase);
    }

    public void PlayRandomTalkAnim()
    {
        if (_phrases.Length != 0)
        {
            Talk(_phrases[Random.Range(0, _phrases.Length)]);
        }
    }

    private void Talk(AudioClip clip)
    {
        // Only an idle shopkeeper starts talking, so phrases do not overlap and only one stop
        // handler is attached at a time.
        if (_shopKeeperMovieClip.currentSequence.name == "idle")
        {
            _shopKeeperMovieClip.setSequence("talk", true);
            _shopKeeperMovieClip.settings.targetFPS = CalculateFPSForAudio(clip);
            _shopKeeperMovieClip.on_stop_play += OnTalkAnimComplete;
            Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, clip));
        }
    }
    
    private void OnTalkAnimComplete(IGAFMovieClip mc)
    {
        _shopKeeperMovieClip.settings.targetFPS = _defaultFPS;
        _shopKeeperMovieClip.on_stop_play -= OnTalkAnimComplete;
        _shopKeeperMovieClip.setSequence("idle", true);
    }

    private uint CalculateFPSForAudio(AudioClip clip)
    {
        uint userFPS = _defaultFPS;
        // Reads the talk sequence, since Talk switches to it first. Example: 24 frames at 30 fps
        // take 0.8s; for 1.6s of audio, 0.8 / 1.6 * 30 = 15, returned as 16.
        uint animFrames = _shopKeeperMovieClip.currentSequence.endFrame - _shopKeeperMovieClip.currentSequence.startFrame;
        float audioTimeInSec = clip.length;
        float animTimeInSec = (float)animFrames / (float)userFPS;

        return (uint)(1 + Mathf.RoundToInt(animTimeInSec / audioTimeInSec * userFPS));
    }
}
