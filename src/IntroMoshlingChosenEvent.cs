/*
 * Event carrying the moshling ids offered in a hatch and the chosen value. The intro controller
 * uses chosenMoshlingIndex as a moshling type when building bundle names.
 */
using System.Collections.Generic;

public class IntroMoshlingChosenEvent : IEvent
{
    public const string NAME = "MoshlingChosen";

    public readonly List<int> moshlingIds;
    public readonly int chosenMoshlingIndex;

    public IntroMoshlingChosenEvent(List<int> moshlingIds, int chosenMoshlingIndex)
    {
        this.moshlingIds = moshlingIds;
        this.chosenMoshlingIndex = chosenMoshlingIndex;

    }

    public string GetName()
    {
        return IntroMoshlingChosenEvent.NAME;
    }
}
