/*
 * Minigame callbacks for a minigame running inside the app. Text comes from LocalizationManager,
 * and scene changes are raised as LoadPlayAreaEvent through the event manager.
 */
using UnityEngine;

public class IntegratedMiniGameEventHandler : IMinigameEventHandler
{
   private AudioSource _bgmSource;
   private AudioSource _sfxSource;

   public void AwardRewards(int rox, int xp)
   {
   }

   public string GetLocalizedString(string localeKey)
   {
      return LocalizationManager.GetText(localeKey);
   }

   public void PlaySound(AudioClip soundClip, bool isSFX)
   {
   }

   public void LoadScene(string sceneName)
   {
      // No scene params are passed, so the play area receives null.
      Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent(sceneName));
   }
}
