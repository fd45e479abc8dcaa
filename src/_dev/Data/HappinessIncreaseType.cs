/// <summary>
/// Five values, DAILY_CHALLENGE to PUZZLE_SCORE, numbered 0 to 4 in order.
/// </summary>
public enum HappinessIncreaseType
{
    DAILY_CHALLENGE,
    FEEDING,
    GAMES_COMPLETE,
    HATCH_SM,
    PUZZLE_SCORE
}
