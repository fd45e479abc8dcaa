/// <summary>
/// Immutable event, identified by NAME, that carries the name of a scene to load.
/// </summary>
public class ExitTreehouseEvent : IEvent
{
    public const string NAME = "ExitTreehouseEvent";

    public readonly string sceneToLoad;

    public ExitTreehouseEvent(string sceneToLoad)
   {
        this.sceneToLoad = sceneToLoad;
   }

    public string GetName() { return NAME; }
}
