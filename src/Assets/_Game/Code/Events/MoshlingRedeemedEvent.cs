/*
 * Carries a redeemed moshling's ID and, optionally, an egg object already in the scene; the egg is
 * null when omitted.
 */
using UnityEngine;

public class MoshlingRedeemedEvent : IEvent
{
    public readonly int moshlingID;
    public readonly GameObject eggInstance;

    public MoshlingRedeemedEvent(int moshlingID, GameObject eggInstance = null)
    {
        this.moshlingID = moshlingID;
        this.eggInstance = eggInstance;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
