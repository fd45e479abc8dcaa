/// <summary>
/// Handles any event by awarding an egg through the game model's EggInventory, then requesting the
/// "Sanctuary" play area, and always reports the event as handled.
/// </summary>
public class AwardEggEventListener : IEventListener {

    private EggInventory _eggInventory;

    public AwardEggEventListener(GameModel gameModel) {
        _eggInventory = gameModel.EggInventory;
    }

    public bool HandleEvent(IEvent evt)
    {
        _eggInventory.AwardEgg();
        Singleton<EventManager>.Instance.TriggerEvent(new LoadPlayAreaEvent("Sanctuary", null));
		return true;
    }
}
