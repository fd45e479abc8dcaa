/// <summary>
/// Carries the lock level for the monstar locked pop-up and a location string, which is empty when
/// omitted.
/// </summary>
public class ShowMonstarLockPopupEvent : IEvent
{
    public int lockLevel;
    public string location;

    public ShowMonstarLockPopupEvent(int lockLevel, string location = "")
    {
        this.lockLevel = lockLevel;
        this.location = location;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
