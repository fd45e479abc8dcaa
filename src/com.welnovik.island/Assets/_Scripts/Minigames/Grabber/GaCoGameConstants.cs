/// <summary>
/// Constants of the grabber (GaCo: the game's capsule machine). A prize ball is named after the index of its prefab
/// in GrabberMiniGame's prize list, and that index is the ball's colour, which picks the empty ball animation.
/// </summary>
public static class GaCoGameConstants
{
    public enum EggColor
    {
        Red,
        Yellow,
        Blue
    }
}
