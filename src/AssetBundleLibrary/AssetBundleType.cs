/// <summary>
/// Five bundle kinds as enum constants, numbered 0 to 4 in order.
/// </summary>
public enum AssetBundleType
{
    ALPHABET,
    HOUSES,
    ITEMS,
    MOSHLING,
    SCENES
}
