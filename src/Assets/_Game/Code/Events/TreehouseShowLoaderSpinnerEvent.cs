/// <summary>
/// Event carrying whether the treehouse loader spinner should be visible; GetName returns its
/// type's name.
/// </summary>
public class TreehouseShowLoaderSpinnerEvent : IEvent
{
    public readonly bool isVisible;

    public TreehouseShowLoaderSpinnerEvent(bool isVisible)
    {
        this.isVisible = isVisible;
    }

    public string GetName()
    {
        return this.GetType().ToString();
    }
}
