/*
 * Minigame callbacks for a minigame running on its own. Rewards are only logged, locale keys come
 * back unchanged, and scenes load directly through SceneManager. PlaySound creates one SFX and one
 * looping BGM AudioSource on first use and reuses them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StandaloneMiniGameEventHandler : IMinigameEventHandler
{
   private AudioSource _bgmSource;
   private AudioSource _sfxSource;

   public void AwardRewards(int rox, int xp)
   {
      Debug.LogWarningFormat("Awarding moshling {0} rox and {1} xp!", rox, xp);
   }

   public string GetLocalizedString(string localeKey)
   {
      return localeKey;
   }

   public void PlaySound(AudioClip soundClip, bool isSFX)
   {
      if (isSFX)
      {
         if (_sfxSource == null)
         {
            var sfxObject = new GameObject("SFX");
            _sfxSource = sfxObject.AddComponent<AudioSource>();
         }

         // PlayOneShot lets overlapping effects share one source.
         _sfxSource.PlayOneShot(soundClip);
      }
      else
      {
         if (_bgmSource == null)
         {
            var bgmObject = new GameObject("BGM");
            _bgmSource = bgmObject.AddComponent<AudioSource>();
            _bgmSource.loop = true;
         }
         
         // Setting a new clip and calling Play replaces the current track and starts it from the
         // beginning.
         _bgmSource.clip = soundClip;
         _bgmSource.Play();
      }
   }

   public void LoadScene(string sceneName)
   {
      SceneManager.LoadScene(sceneName);
   }
}
