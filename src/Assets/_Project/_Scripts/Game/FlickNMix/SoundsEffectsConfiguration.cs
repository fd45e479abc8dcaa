/*
 * Turns the mini-game's sound requests into audio events on the global EventManager instead of
 * playing clips itself. One-off effects and music go out as PlayAudioEvent with SFX or MUSIC
 * types, and looping stops go out as StopLoopingSfxEvent. Each clip is assigned in the inspector.
 */
using UnityEngine;

public class FlickNMixSoundEffects : MonoBehaviour 
{
    [SerializeField]
    private AudioClip _recipeScreenMusic;


    [SerializeField]
    private AudioClip _conveyorBeltSound;


    [SerializeField]
    private AudioClip _flickSound;


    [SerializeField]
    private AudioClip _splatSound;

    [SerializeField]
    private AudioClip _recipeSuccessSound;

    [SerializeField]
    private AudioClip _recipeFailedSound;

    [SerializeField]
    private AudioClip _perfectHitSound;


    /// <summary>
    /// Indexed by star position; the results screen passes 0 to 2, so the array needs at least
    /// three clips.
    /// </summary>
    [SerializeField]
    private AudioClip[] _starUnlockedSounds;


    public void PlayRecipeScreenMusic()
    {
        TriggerMusic(_recipeScreenMusic);
    }


    public void StopMusic()
    {
        // Stops the music by sending the recipe-screen track again at volume 0.
        TriggerMusic(_recipeScreenMusic, 0);
    }


    public void PlayConveyorBeltSound()
    {
        // Sent as a one-off effect at 0.3 volume.
        TriggerOneOffSfx(_conveyorBeltSound, .3f);
    }


    public void StopConveyorBeltSound()
    {
        // Sends a stop event for looping effects.
        StopLoopingSFX();
    }


    public void PlayFlickSound()
    {
        TriggerOneOffSfx(_flickSound);
    }


    public void PlaySplatSound()
    {
        TriggerOneOffSfx(_splatSound);
    }


    public void PlayRecipeSuccessSound()
    {
        TriggerOneOffSfx(_recipeSuccessSound);
    }


    public void PlayRecipeFailedSound()
    {
        TriggerOneOffSfx(_recipeFailedSound);
    }


    public void PlayPerfectHitSound()
    {
        TriggerOneOffSfx(_perfectHitSound);
    }


    public void PlayStarUnlockedSound(int star)
    {
        TriggerOneOffSfx(_starUnlockedSounds[star]);
    }


    private void TriggerMusic(AudioClip audioClip, float volume = 1)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, audioClip, volume: volume));
    }


    private void StartLoopingSFX(AudioClip audioClip, float volume = 1)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayLoopingSfxEvent(audioClip, volume: volume));
    }


    private void StopLoopingSFX()
    {
        Singleton<EventManager>.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }


    private void TriggerOneOffSfx(AudioClip audioClip, float volume = 1)
    {
        Singleton<EventManager>.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip, volume: volume));
    }
}
