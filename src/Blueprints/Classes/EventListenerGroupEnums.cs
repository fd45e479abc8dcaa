/// <summary>
/// Groups a listener can be filed under in EventManager; None is the default.
/// </summary>
public enum EventListenerGroupEnums
{
    None
}
