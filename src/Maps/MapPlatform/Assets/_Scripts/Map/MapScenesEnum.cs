/// <summary>
/// These three map scenes take the values 0, 1 and 2 in declaration order.
/// </summary>
public enum MapScenesEnum
{
    Arcade,
    ShoppingCentre,
    Treehouse
}
