/// <summary>
/// Takes an event through HandleEvent and answers with a bool.
/// </summary>
public interface IEventListener {
    bool HandleEvent(IEvent evt);
}
