/*
 * Plays the game's audio through a fixed set of child AudioSources, with clips looked up by enum
 * from a dictionary loaded out of the shared asset bundle. Init must run first. It loads the clips
 * and moshling clip counts, picks the sources by child order, and records each mixer parameter's
 * starting volume, which unmuting later restores. Music alternates between two sources, so a new
 * track crossfades in over the old one, and a track played once brings the previous one back when
 * it ends. Muting works on exposed mixer parameters rather than on the sources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Reads _sfxSource, so it is null until LoadAudioSources has run.
    /// </summary>
    public AudioMixerGroup AudioMixerGroup_sfx
    {
        get
        { return _sfxSource.outputAudioMixerGroup; }
    }


    [SerializeField]
    private AudioMixer _audioMixer;

    [SerializeField]
    private List<EnumeratedAudioClip> _enumeratedAudioClips;

    [SerializeField]
    private MoshlingAudioClipCount[] _moshlingClipCounts;


    private Dictionary<AudioClipEnum, AudioClip> _audioClips;
    private Dictionary<MoshlingAudioClipEnum, int> _moshlingAudioClipCounts;

    /// <summary>
    /// Volume of each exposed mixer parameter as read at Init; MuteGroup reads from here only when
    /// unmuting, so an unknown name throws KeyNotFoundException then.
    /// </summary>
    private Dictionary<string, float> _groupDefaultVolumes = new Dictionary<string, float>();

    private AudioSource _buttonSource;
    private AudioSource _sfxSource;
    /// <summary>
    /// Two music sources; whichever is louder counts as the current track in ChangeMusic.
    /// </summary>
    private AudioSource[] _musicSource;
    private AudioSource _voiceOverSource;
    private AudioSource _muffledSource;
    private AudioSource _loopingSfxSource;
    private AudioSource _moshlingSource;
    private bool _musicPaused = false;
    public void Init()
    {
        DontDestroyOnLoad(this);

        LoadAudioClips();
        LoadMoshlingClipInfo();

        LoadAudioSources();

        StoreDefaultVolumeLevels();
    }

    private void LoadAudioClips()
    {
        Debug.Log("[AudioManager] LoadAudioClips");
        _audioClips = new Dictionary<AudioClipEnum, AudioClip>(_enumeratedAudioClips.Count);

        foreach (EnumeratedAudioClip enumeratedAudioClip in _enumeratedAudioClips)
            _audioClips.Add(enumeratedAudioClip.clipEnum, GetAudioClipFromBundle(enumeratedAudioClip.audioClipName));
    }

    private AudioClip GetAudioClipFromBundle(string name)
    {
        AudioClip audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES,"shared_base", name);
        return audioClip;
    }

    private void LoadMoshlingClipInfo()
    {
        _moshlingAudioClipCounts = new Dictionary<MoshlingAudioClipEnum, int>();
        foreach (MoshlingAudioClipCount bookClipCount in _moshlingClipCounts)
            _moshlingAudioClipCounts.Add(bookClipCount.moshlingClip, bookClipCount.numberOfAudioFiles);
    }
    /// <summary>
    /// Relies on the order GetComponentsInChildren returns; needs at least nine child AudioSources,
    /// since index 8 is read, or it throws IndexOutOfRangeException.
    /// </summary>
    public void LoadAudioSources()
    {
        AudioSource[] audioSource = gameObject.GetComponentsInChildren<AudioSource>();

        _buttonSource = audioSource[0];
        _sfxSource = audioSource[1];
        _musicSource = new AudioSource[] { audioSource[2], audioSource[3] };
        _voiceOverSource = audioSource[4];
        _muffledSource = audioSource[5];
        _loopingSfxSource = audioSource[6];
        _moshlingSource = audioSource[8];
    }

    private void StoreDefaultVolumeLevels()
    {
        StoreVolume("SFXVolume");
        StoreVolume("MusicVolume");
        StoreVolume("ButtonVolume");
        StoreVolume("VOVolume");
        StoreVolume("MuffledSfxVolume");
        StoreVolume("LoopingSfxVolume");
        StoreVolume("VideoVolume");
        StoreVolume("MoshlingVolume");
    }

    private void StoreVolume(string groupName)
    {
        float retVal = 0.0f;
        _audioMixer.GetFloat(groupName, out retVal);
        _groupDefaultVolumes[groupName] = retVal;
    }

    public void MuteVideo(bool mute)
    {
        MuteGroup("VideoVolume", mute);
    }

    public void MuteMusic(bool mute)
    {
        MuteGroup("MusicVolume", mute);
        MuteGroup("VideoVolume", mute);
    }

    public void MuteSFX(bool mute)
    {
        MuteGroup("SFXVolume", mute);
        MuteGroup("ButtonVolume", mute);
        MuteGroup("VOVolume", mute);
        MuteGroup("MuffledSfxVolume", mute);
        MuteGroup("LoopingSfxVolume", mute);
        MuteGroup("MoshlingVolume", mute);
    }

    /// <summary>
    /// While a video plays, music and all SFX groups are muted but VideoVolume is left alone;
    /// afterwards each is restored only if its saved setting is exactly "1".
    /// </summary>
    public void ControlAudioDuringVideoPlayback(bool isVideoPlaying)
    {
        if (isVideoPlaying)
        {
            MuteGroup("MusicVolume", true);
            MuteSFX(true);
        }
        else
        {
            MuteGroup("MusicVolume",  PersistanceSystem.GetValueFor(PersistanceKey.MUSIC_ON) != "1");
            MuteSFX(PersistanceSystem.GetValueFor(PersistanceKey.SFX_ON) != "1");
        }
    }

    public void SetGroupVolume(string groupName, float volume)
    {
        // Appends "Volume" to the name, so "Music" sets the MusicVolume parameter.
        _audioMixer.SetFloat(string.Format("{0}Volume", groupName), volume);
    }

    private void MuteGroup(string groupName, bool mute)
    {
            // -80 dB is the mixer's floor and acts as silence; the default volume is looked up
            // only when unmuting, so StoreDefaultVolumeLevels must have run.
            _audioMixer.SetFloat(groupName, mute ? -80 : _groupDefaultVolumes[groupName]);
    }

    private void MuteAll(bool mute)
    {
        MuteGroup("SFXVolume", mute);
        MuteGroup("ButtonVolume", mute);
        MuteGroup("VOVolume", mute);
        MuteGroup("MuffledSfxVolume", mute);
        MuteGroup("MusicVolume", mute);
        MuteGroup("LoopingSfxVolume", mute);
        MuteGroup("VideoVolume", mute);
        MuteGroup("MoshlingVolume", mute);
    }

    private void CrossfadeAudioSources(AudioSource to, AudioSource from, float targetVolume)
    {
        StartCoroutine(PerformCrossfade(to, from, targetVolume, 0.6f));
    }

    /// <summary>
    /// Uses unscaled time, so the fade still runs while Time.timeScale is zero. Progress goes from
    /// 0 to 1 over duration: with 0.6 s, at 0.3 s the old source is at half its starting volume and
    /// the new one is halfway to targetVolume.
    /// </summary>
    private static IEnumerator PerformCrossfade(AudioSource to, AudioSource from, float targetVolume, float duration)
    {
        float toOrigin = to.volume;
        float fromOrigin = from.volume;
        float startTime = Time.unscaledTime;

        to.Play();

        while (Time.unscaledTime - startTime < duration)
        {
            float progress = (Time.unscaledTime - startTime) / duration;

            from.volume = Mathf.Lerp(fromOrigin, 0, progress);
            to.volume = Mathf.Lerp(toOrigin, targetVolume, progress);
            yield return null;
        }
        // The loop exits before progress reaches exactly 1, so the final volumes are set here.
        from.volume = 0f;
        to.volume = targetVolume;
        yield return null;
    }

    public void PlayButtonSound(AudioClipEnum clipEnum)
    {
        if (_audioClips.ContainsKey(clipEnum))
            PlayButtonSound(_audioClips[clipEnum]);
        else
            Debug.LogWarning("[AudioManager] PlayButtonSound Sound Missing : " + clipEnum);

    }

    public void PlayButtonSound(AudioClip audioClip)
    {
        _buttonSource.PlayOneShot(audioClip);
    }

    public void PlaySFX(AudioClipEnum clipEnum, float volume)
    {
        if (_audioClips.ContainsKey(clipEnum))
            PlaySFX(_audioClips[clipEnum], volume);
        else
            Debug.LogWarning("[AudioManager] PlaySFX Sound Missing : " + clipEnum);
    }

    public void PlaySFX(AudioClip audioClip, float volume)
    {
        _sfxSource.PlayOneShot(audioClip,volume);
    }

    public void PlayLoopingSFX(AudioClip audioClip, float volume)
    {
        // SeasonalEventManager may swap the clip for another before it is assigned.
        audioClip = SeasonalEventManager.Instance.GetReplacementAudio(audioClip);

        _loopingSfxSource.clip = audioClip;
        // Volume is set on each play because StopLoopingSFX fades it to zero.
        _loopingSfxSource.volume = volume;
        _loopingSfxSource.Play();
    }

    public void StopLoopingSFX()
    {
        _loopingSfxSource.DOFade(0, 0.2f).OnComplete(() => {
            _loopingSfxSource.Stop();
            _loopingSfxSource.clip = null;
        });
    }

    public void PlayMuffledSFX(AudioClipEnum clipEnum)
    {
        // Unlike PlaySFX, a missing enum throws KeyNotFoundException instead of logging; the same
        // holds for the music and voice-over enum overloads.
        PlayMuffledSFX(_audioClips[clipEnum]);
    }

    public void PlayMuffledSFX(AudioClip audioClip)
    {
        _muffledSource.clip = audioClip;
        // Starts two seconds before the end; a clip shorter than that, for example 1.5 s, starts
        // at 0.
        _muffledSource.time = Mathf.Max(0f, audioClip.length - 2.0f);
        _muffledSource.Play();
    }

    

    public void ChangeMusic(AudioClipEnum clipEnum, float volume)
    {         
        ChangeMusic(_audioClips[clipEnum], volume);       
    }

    public void ChangeMusicOnce(AudioClipEnum clipEnum, float volume)
    {
        ChangeMusic(_audioClips[clipEnum], volume,true);
    }

    /// <summary>
    /// _musicPaused also holds off the restore in WaitForMusicClipToEnd, since a paused source does
    /// not report isPlaying.
    /// </summary>
    public void PauseMusic(bool paused)
    {
        if (paused)
        {
            _musicSource[0].Pause();
            _musicSource[1].Pause();
            _musicPaused = true;
        }
        else
        {
            _musicSource[0].UnPause();
            _musicSource[1].UnPause();
            _musicPaused = false;
        }
    }

    /// <summary>
    /// The louder source is treated as current, and a tie, such as both at 0 on first use, counts
    /// as source 0. If the new clip is already on the current source, that source only fades to
    /// volume over 0.5 s. Otherwise the clip goes on the other source and crossfades in. For
    /// example, with volumes 0 and 0.7, source 1 is current, so a new clip loads on source 0.
    /// </summary>
    public void ChangeMusic(AudioClip audioClip, float volume, bool playOnce = false)
    {
        audioClip = SeasonalEventManager.Instance.GetReplacementAudio(audioClip);

        bool sourceZeroIsPlaying = _musicSource[0].volume < _musicSource[1].volume;

        if (sourceZeroIsPlaying)
        {
            if (audioClip == _musicSource[1].clip)
            {
                _musicSource[1].DOFade(volume, 0.5f);
            }
            else
            {
                _musicSource[0].loop = !playOnce;
                _musicSource[0].clip = audioClip;
                CrossfadeAudioSources(_musicSource[0], _musicSource[1], volume);
            }
        }
        else
        {
            if (audioClip == _musicSource[0].clip)
            {
                _musicSource[0].DOFade(volume, 0.5f);
            }
            else
            {
                _musicSource[1].loop = !playOnce;
                _musicSource[1].clip = audioClip;
                CrossfadeAudioSources(_musicSource[1], _musicSource[0], volume);
            }
        }

        if (playOnce)
        {
            // When a crossfade was started, playingIndex is the source that received the one-shot
            // clip and notPlayingIndex the one fading out, whose track is restored afterwards.
            int playingIndex = sourceZeroIsPlaying ? 0 : 1;
            int notPlayingIndex = sourceZeroIsPlaying ? 1 : 0;

            StartCoroutine(WaitForMusicClipToEnd(playingIndex,notPlayingIndex));
        }
       
    }

    private IEnumerator WaitForMusicClipToEnd(int playingIndex, int notPlayingIndex)
    {
        // Read before the crossfade lowers it, because the crossfade coroutine's first step leaves
        // the old source at its starting volume; the previous track comes back at this volume.
        float restoreVolume = _musicSource[notPlayingIndex].volume;

        while (_musicSource[playingIndex].isPlaying || _musicPaused)
            yield return null;

        // Brings the other source's clip back as a looping track through the normal crossfade.
        ChangeMusic(_musicSource[notPlayingIndex].clip, restoreVolume, false);
    }

    public void AdjustCurrentMusicVolume(float newVolume, float fadeSpeed)
    {
        if(_musicSource[0].volume > 0)
        {
            _musicSource[0].DOFade(newVolume, 0.5f);
        }
        else if(_musicSource[1].volume > 0)
        {
            _musicSource[1].DOFade(newVolume, 0.5f);
        }
    }

    public void PlayVoiceOver(AudioClipEnum clipEnum)
    {
        PlayVoiceOver(_audioClips[clipEnum]);
    }

    public void PlayVoiceOver(AudioClip audioClip)
    {
       
        _voiceOverSource.Stop();
        _voiceOverSource.clip = audioClip;
        _voiceOverSource.Play();
    }

    public void PlayMoshlingSound(AudioClip audioClip)
    {
        _moshlingSource.PlayOneShot(audioClip,1.0f);
    }

    public void PlayMoshlingSound(MoshlingAudioClipEnum clipEnum)
    {
        // Random.Range with ints excludes its upper bound, so a count of 3 picks a suffix of 1, 2
        // or 3; the enum must have an entry in _moshlingAudioClipCounts.
        string clipName = clipEnum.ToString() + UnityEngine.Random.Range(1, _moshlingAudioClipCounts[clipEnum] + 1);
        AudioClip audioClip = AssetBundleLibrary.Instance.LoadSound(AssetBundleType.SCENES,"shared_audio_moshling", clipName);

        PlayMoshlingSound(audioClip);
    }
}//end AudioManager
