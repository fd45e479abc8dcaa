/*
 * Plays the mini-game's music and effects by raising PlayAudioEvent, PlayLoopingSfxEvent and
 * StopLoopingSfxEvent through EventManager instead of owning audio sources. Timed steps use a
 * private coroutine helper, and the first-ingredient cue stops all of them, including the pending
 * switch from intro to loop music. Destroying the component stops the looping sound.
 */
using System;
using System.Collections;
using UnityEngine;

public class PotionCommotionSoundController : MonoBehaviour
{
    [SerializeField] 
    private AudioClip _jungleMusicIntro;
    [SerializeField]
    private AudioClip _jungleMusicLoop;
    [SerializeField]
    private AudioClip _jungleWhistleLoop;
    [SerializeField]
    private AudioClip _jungleDrumsLoop;
    [SerializeField]
    private AudioClip _JungleDrumsLoop2;
    [SerializeField]
    private AudioClip _jungleCreepyVoiceLoop;
    [SerializeField]
    private AudioClip _jungleCreepyVoiceLoop2;
    
    [SerializeField]
    private AudioClip _magic;
    [SerializeField]
    private AudioClip _shake1;
    [SerializeField]
    private AudioClip _shake2;
    [SerializeField]
    private AudioClip _mixSucces;
    [SerializeField]
    private AudioClip _wrongMix;
    [SerializeField]
    private AudioClip _cauldronDrop;

    /// <summary>
    /// The intro plays as a looping effect at 0.8, and after 5.2 seconds the loop clip replaces it.
    /// </summary>
    public void PlayIntroMusic()
    {
        StartLoopingSFX(_jungleMusicIntro, 0.8f);
        StartCoroutine(DelayedAction(5.2f, PlayLoopMusic));
    }

    private void PlayLoopMusic()
    {
        StartLoopingSFX(_jungleMusicLoop, 0.8f);
    }

    /// <summary>
    /// Only the first ingredient (1) swaps the intro loop for whistle music; every call plays the
    /// magic sound twice, 2 seconds apart.
    /// </summary>
    public void PlayIngredientMusic(int ingredientSelected)
    {
        if (ingredientSelected == 1)
        {
            StopAllCoroutines();
            StopLoopingSFX();
            TriggerMusic(_jungleWhistleLoop, 0.7f);
        }

        PlayMagicSound();
        
        StartCoroutine(DelayedAction(2, PlayMagicSound));
    }

    private void PlayMagicSound()
    {
        TriggerOneOffSfx(_magic);
    }

    public void IngredientsMergeSound()
    {
        TriggerMusic(_jungleDrumsLoop);
        StopLoopingSFX();
        TriggerOneOffSfx(_jungleCreepyVoiceLoop);
        TriggerOneOffSfx(_magic);
    }

    public void PrepareForCauldronShake()
    {
        StopLoopingSFX();
        TriggerOneOffSfx(_jungleCreepyVoiceLoop2);
        TriggerOneOffSfx(_magic);
    }

    /// <summary>
    /// Alternates clips by parity, so 1 plays shake 2 and 2 plays shake 1, both at 0.5 volume; the
    /// first shake (1) also starts the second drum track.
    /// </summary>
    public void ShakeSound(int amount)
    {
        if (amount % 2 == 0)
        {
            TriggerOneOffSfx(_shake1, 0.5f);
        }
        else
        {
            TriggerOneOffSfx(_shake2, 0.5f);
        }

        if (amount == 1)
        {
            TriggerMusic(_JungleDrumsLoop2);
        }
    }

    /// <summary>
    /// Both result sounds silence the music, play their sting, and restart the intro after 2
    /// seconds.
    /// </summary>
    public void GoodResultSound()
    {
        StopMusic();
        TriggerOneOffSfx(_mixSucces);
        StartCoroutine(DelayedAction(2, PlayIntroMusic));
    }

    public void BadResultSound()
    {
        StopMusic();
        TriggerOneOffSfx(_wrongMix);
        StartCoroutine(DelayedAction(2, PlayIntroMusic));
    }

    /// <summary>
    /// Silences music by replaying the loop clip as music at volume 0.
    /// </summary>
    private void StopMusic()
    {
        TriggerMusic(_jungleMusicLoop, 0);
    }

    public void DropCauldronSound()
    {
        StartCoroutine(DelayedAction(.5f, PlayCauldronSound));
    }

    private void PlayCauldronSound()
    {
        TriggerOneOffSfx(_cauldronDrop, 0.5f);
    }

    private void TriggerMusic(AudioClip audioClip, float volume = 1)
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.MUSIC, audioClip, volume));
    }
    
    private void StartLoopingSFX(AudioClip audioClip, float volume = 1)
    {
        EventManager.Instance.TriggerEvent(new PlayLoopingSfxEvent(audioClip, volume));
    }
    
    private void StopLoopingSFX()
    {
        EventManager.Instance.TriggerEvent(new StopLoopingSfxEvent());
    }

    private void TriggerOneOffSfx(AudioClip audioClip, float volume = 1)
    {
        EventManager.Instance.TriggerEvent(new PlayAudioEvent(AudioEventTypeEnum.SFX, audioClip, volume));
    }
    
    private IEnumerator DelayedAction(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    private void OnDestroy()
    {
        StopLoopingSFX();
    }
}
