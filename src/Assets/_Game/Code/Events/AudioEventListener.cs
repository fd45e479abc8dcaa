/// <summary>
/// Routes audio events to the AudioManager it is given. HandleEvent switches on the event's name,
/// casts the event to the matching type and calls the AudioManager method for it, and it ignores
/// any name it doesn't know. Several events can carry either a clip enum or an AudioClip, and a
/// flag on each decides which AudioManager overload receives it.
/// </summary>
public class AudioEventListener : IEventListener
{
    private AudioManager _audioManager;

    public AudioEventListener(AudioManager audioManager)
    {
        _audioManager = audioManager;
    }

    public bool HandleEvent(IEvent evt)
    {
        // The name picks the type to cast to, so an event's GetName must match the class it really
        // is.
        switch (evt.GetName())
        {
            case PlayAudioEvent.NAME:
                HandlePlayAudioEvent(evt as PlayAudioEvent);
                break;
            case PauseAudioEvent.NAME:
                HandlePauseAudioEvent(evt as PauseAudioEvent);
                break;
            case MuteAudioEvent.NAME:
                HandleMuteAudioEvent(evt as MuteAudioEvent);
                break;
            case PlayLoopingSfxEvent.NAME:
                HandlePlayLoopingSfxEvent(evt as PlayLoopingSfxEvent);
                break;
            case StopLoopingSfxEvent.NAME:
                // Stopping a looping sound needs nothing from the event, so there is no cast.
                _audioManager.StopLoopingSFX();
                break;
            case ChangeMusicVolumeEvent.NAME:
                HandleChangeMusicVolumeEvent(evt as ChangeMusicVolumeEvent);
                break;
            case MoshlingAudioEvent.NAME:
                HandleMoshlingAudioEvent(evt as MoshlingAudioEvent);
                break;
            case VideoAudioHandlerEvent.NAME:
                HandleVideoAudioHandlerEvent(evt as VideoAudioHandlerEvent);
                break;
        }
        // Every event is reported as handled, including names that no case matches.
        return true;
    }

    private void HandlePlayAudioEvent(PlayAudioEvent audioEvent)
    {
        // With CUSTOM, the event's own audioClip is played; any other enum value goes to the
        // AudioManager overload that takes the enum.
        bool customClip = audioEvent.audioClipEnum == AudioClipEnum.CUSTOM;

        switch (audioEvent.audioEventType)
        {
            case AudioEventTypeEnum.BUTTON:
                if (customClip)
                    _audioManager.PlayButtonSound(audioEvent.audioClip);
                else
                    _audioManager.PlayButtonSound(audioEvent.audioClipEnum);
                break;
            case AudioEventTypeEnum.SFX:
                if (customClip)
                    _audioManager.PlaySFX(audioEvent.audioClip, audioEvent.volume);
                else
                    _audioManager.PlaySFX(audioEvent.audioClipEnum, audioEvent.volume);
                break;
            case AudioEventTypeEnum.MUFFLED_SFX:
                if (customClip)
                    _audioManager.PlayMuffledSFX(audioEvent.audioClip);
                else
                    _audioManager.PlayMuffledSFX(audioEvent.audioClipEnum);
                break;
            case AudioEventTypeEnum.MUSIC:
                if (customClip)
                    _audioManager.ChangeMusic(audioEvent.audioClip, audioEvent.volume);
                else
                    _audioManager.ChangeMusic(audioEvent.audioClipEnum, audioEvent.volume);
                break;
            // Here the two paths differ: a custom clip goes to ChangeMusic with its extra flag set
            // to true, and an enum clip goes to ChangeMusicOnce.
            case AudioEventTypeEnum.MUSIC_ONCE:
                if (customClip)
                    _audioManager.ChangeMusic(audioEvent.audioClip, audioEvent.volume, true);
                else
                    _audioManager.ChangeMusicOnce(audioEvent.audioClipEnum, audioEvent.volume);
                break;
            case AudioEventTypeEnum.VOICE_OVER:
                if (customClip)
                    _audioManager.PlayVoiceOver(audioEvent.audioClip);
                else
                    _audioManager.PlayVoiceOver(audioEvent.audioClipEnum);
                break;
        }
    }

    private void HandlePauseAudioEvent(PauseAudioEvent audioEvent)
    {
        _audioManager.PauseMusic(audioEvent.paused);
    }

    private void HandleMuteAudioEvent(MuteAudioEvent audioEvent)
    {
        // The event says what is on and the manager takes what is muted, so both flags are
        // inverted: musicOn false mutes the music.
        _audioManager.MuteMusic(!audioEvent.musicOn);
        _audioManager.MuteSFX(!audioEvent.sfxOn);
    }

    private void HandlePlayLoopingSfxEvent(PlayLoopingSfxEvent audioEvent)
    {
        _audioManager.PlayLoopingSFX(audioEvent.audioClip, audioEvent.volume);
    }

    private void HandleChangeMusicVolumeEvent(ChangeMusicVolumeEvent audioEvent)
    {
        _audioManager.AdjustCurrentMusicVolume(audioEvent.volume, audioEvent.fadeSpeed);
    }

    private void HandleMoshlingAudioEvent(MoshlingAudioEvent audioEvent)
    {
        // usesClipEnum chooses between the event's moshlingClip and its audioClip; the other field
        // is ignored.
        if (audioEvent.usesClipEnum)
            _audioManager.PlayMoshlingSound(audioEvent.moshlingClip);
        else
            _audioManager.PlayMoshlingSound(audioEvent.audioClip);
    }

    private void HandleVideoAudioHandlerEvent(VideoAudioHandlerEvent audioEvent)
    {
        _audioManager.ControlAudioDuringVideoPlayback(audioEvent.isVideoPlaying);
    }
}
