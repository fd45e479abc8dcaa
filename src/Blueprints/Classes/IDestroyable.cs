/// <summary>
/// Lets a caller ask an object to tear itself down through Destroy.
/// </summary>
public interface IDestroyable
{
    void Destroy();
}
