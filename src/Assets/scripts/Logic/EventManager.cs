/*
 * Event carrying a moshling id, identified by the NAME constant that GetName returns.
 */
using UnityEngine;

public class MoshlingRegisteredEvent : IEvent
{
    public const string NAME = "MoshlingRegistered";
    public readonly int moshlingID;

    public MoshlingRegisteredEvent(int moshlingID)
    {
        this.moshlingID = moshlingID;
    }

    public string GetName()
    {
        return NAME;
    }
}
