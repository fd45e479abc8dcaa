/*
 * LoadBumbletronEvent carries an egg model, the egg's transform and a moshling model. Its listener
 * decides what happens when that egg is tapped. A missing or uncleaned egg shows the cleaning
 * tutorial and moves to the Bumbletron when the tutorial's callback runs. A cleaned egg moves
 * there directly if spoons are held or the free-spoon content is still locked. Otherwise a random
 * cracking tip leads to the spoons popup.
 */
using UnityEngine;

public class LoadBumbletronEvent : IEvent
{
    public readonly SuperMoshlingEggModel eggModel;
    public readonly MoshlingModel moshlingModel;
    public readonly Transform eggTransform;
    public string GetName() { return NAME; }
    public static string NAME = "LoadBumbletronEvent";
    public LoadBumbletronEvent(SuperMoshlingEggModel eggModel, Transform eggTransform, MoshlingModel moshlingModel)
    {
        this.eggModel = eggModel;
        this.eggTransform = eggTransform;
        this.moshlingModel = moshlingModel;
    }
}

public class LoadBumbletronEventListener : IEventListener
{
    private LockedContentManager _lockedContentManager;
    private CurrencyModel _spoonsModel;

    public LoadBumbletronEventListener(LockedContentManager lockedContentManager, CurrencyModel spoonsModel)
    {
        _lockedContentManager = lockedContentManager;
        _spoonsModel = spoonsModel;
    }

    public bool HandleEvent(IEvent evt)
    {
        // The as cast yields null for any other event type, and the next line would then throw.
        // Only a LoadBumbletronEvent may be routed here.
        LoadBumbletronEvent loadEvent = evt as LoadBumbletronEvent;
        SuperMoshlingEggModel eggModel = loadEvent.eggModel;
        
        if (eggModel == null || !eggModel.isCleaned)
        {
            EventManager.Instance.TriggerEvent(new TutorialEvent("tutorial_collection_supermoshling_clean", null, () => TransitionToBumbletron(loadEvent.eggTransform, loadEvent.moshlingModel)));
        }
        else if (_spoonsModel.totalCurrency > 0 || !_lockedContentManager.IsUnlocked(LockedContentType.BumbletronFreeSpoon))
        {
            TransitionToBumbletron(loadEvent.eggTransform, loadEvent.moshlingModel);
        }
        else
        {
            // The int overload of Random.Range excludes its maximum, so the suffix is 0 or 1.
            string tipType = string.Format("tutorial_collection_supermoshling_crack_{0}", Random.Range(0, 2));
            EventManager.Instance.TriggerEvent(new TutorialEvent(tipType, null, () => EventManager.Instance.TriggerEvent(new ShowSpoonsPopupEvent(false))));
        }
        // Every branch reports the event as handled.
        return true;
    }

    private void TransitionToBumbletron(Transform eggTransform, MoshlingModel moshlingModel)
    {
        EventManager.Instance.TriggerEvent(new SuperMoshlingEggTappedEvent(eggTransform, moshlingModel));
    }
}
