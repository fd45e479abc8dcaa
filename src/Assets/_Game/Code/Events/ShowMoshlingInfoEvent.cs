/*
 * Carries what the moshling info pop-up needs: the moshling model, whether it has hatched, a
 * display colour, adopted and friendlies flags, and the monstar model. The listener ignores the
 * event when the moshling model is null.
 */
using UnityEngine;

public class ShowMoshlingInfoEvent : IEvent
{
    public readonly MoshlingModel moshlingModel;
    public readonly bool moshlingHatched;
    public readonly Color colour;
    public readonly bool isAdoptedMoshling;
    public readonly bool isFriendlies;
    public readonly MonstarModel monstarModel;

    public ShowMoshlingInfoEvent(MoshlingModel moshlingModel, bool moshlingHatched, Color colour, bool isAdoptedMoshling, bool isFriendlies, MonstarModel monstarModel)
    {
        this.moshlingModel = moshlingModel;
        this.moshlingHatched = moshlingHatched;
        this.colour = colour;
        this.isAdoptedMoshling = isAdoptedMoshling;
        this.isFriendlies = isFriendlies;
        this.monstarModel = monstarModel;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
