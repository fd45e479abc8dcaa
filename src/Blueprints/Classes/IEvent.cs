/// <summary>
/// Names an event by the string that GetName returns.
/// </summary>
public interface IEvent {
    string GetName();
}
