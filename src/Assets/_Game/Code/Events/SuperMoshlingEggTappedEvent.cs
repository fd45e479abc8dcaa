/*
 * Carries the tapped egg's transform and its moshling model, which the listener uses to scroll,
 * animate and load the play area.
 */
using UnityEngine;

public class SuperMoshlingEggTappedEvent : IEvent
{
    public Transform eggTransform;
    public MoshlingModel moshlingModel;

    public SuperMoshlingEggTappedEvent(Transform eggTransform, MoshlingModel moshlingModel)
    {
        this.eggTransform = eggTransform;
        this.moshlingModel = moshlingModel;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
