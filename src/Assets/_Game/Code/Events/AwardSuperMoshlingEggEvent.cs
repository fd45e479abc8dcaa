/// <summary>
/// Carries a super moshling egg award: the content ID to unlock and whether it was unlocked this
/// session. This constructor always sets isRandom to false.
/// </summary>
public class AwardSuperMoshlingEggEvent : IEvent
{
    public readonly int contentID;
    public readonly bool unlockedThisSession;
    public readonly bool isRandom;

    public AwardSuperMoshlingEggEvent(int contentID, bool unlockedThisSession)
    {
        this.contentID = contentID;
        this.unlockedThisSession = unlockedThisSession;
        this.isRandom = false;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
