using UnityEngine;

/// <summary>
/// What a minigame asks of whoever runs it: inside the game (IntegratedMiniGameEventHandler) or on its own
/// (StandaloneMiniGameEventHandler).
/// </summary>
public interface IMinigameEventHandler
{
   void AwardRewards(int rox, int xp);
   string GetLocalizedString(string localeKey);
   void PlaySound(AudioClip soundClip, bool isSFX);
   void LoadScene(string sceneName);
}
