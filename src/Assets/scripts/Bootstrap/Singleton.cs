/// <summary>
/// Exposes one shared T per closed type, built with new T() when the static field initialises.
/// </summary>
public abstract class Singleton<T> where T : new()
{
    public static T Instance { get { return _instance; } }

    protected Singleton()
    {

    }
    private static T _instance = new T();
}
