/*
 * Handles an award event by unlocking the egg in the game model's egg inventory. Only for unlocks
 * from the current session, it then sends an analytics event with the content ID under the
 * "moshling" key.
 */
using System.Collections.Generic;

public class AwardSuperMoshlingEggEventListener : IEventListener
{
    private EggInventory _eggInventory;

    public AwardSuperMoshlingEggEventListener(GameModel gameModel)
    {
        _eggInventory = gameModel.EggInventory;
    }

    public bool HandleEvent(IEvent evt)
    {
        AwardSuperMoshlingEggEvent awardSuperMoshlingEggEvent = evt as AwardSuperMoshlingEggEvent;

        // The unlock runs whatever unlockedThisSession holds; that flag only decides whether the
        // analytics event is sent.
        _eggInventory.UnlockSuperMoshlingEgg(awardSuperMoshlingEggEvent.contentID);

        if (awardSuperMoshlingEggEvent.unlockedThisSession)
        {
            FireSuperMoshlingEggUnlockedEvent(awardSuperMoshlingEggEvent.contentID);
        }

        return true;
    }

    void FireSuperMoshlingEggUnlockedEvent(int moshlingID)
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.TriggerEvent(new FacebookAnalyticEvent(AnalyticNames.AN_MOSHLING_UNLOCK, new Dictionary<string, object>{
                { "moshling", moshlingID }
            }));
    }
}
