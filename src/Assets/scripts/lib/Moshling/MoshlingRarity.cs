/// <summary>
/// The values of MoshlingInfo.rarity, as the moshlings config gives them: 0 for a basic moshling, above for a rare one.
/// </summary>
public static class MoshlingRarity
{
	public const int BASIC = 0;
}
