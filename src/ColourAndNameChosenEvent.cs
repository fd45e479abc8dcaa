/// <summary>
/// Carries a chosen name and colour number to listeners. The intro controller passes them on to
/// register a custom moshling, and GetName returns NAME for dispatch.
/// </summary>
public class ColourAndNameChosenEvent : IEvent
{
    public const string NAME = "ColourAndNameChosenEvent";

    public readonly string chosenName;
    public readonly int chosenColour;

    public ColourAndNameChosenEvent(string chosenName, int chosenColour)
    {
        this.chosenName = chosenName;
        this.chosenColour = chosenColour;
    }
    
    public string GetName()
    {
        return ColourAndNameChosenEvent.NAME;
    }
}
