/// <summary>
/// Six values, BASIC to RUBY, numbered 0 to 5 in order.
/// </summary>
public enum MonstarLevelType
{
    BASIC,
    BRONZE,
    SILVER,
    GOLD,
    SAPPHIRE,
    RUBY
}
