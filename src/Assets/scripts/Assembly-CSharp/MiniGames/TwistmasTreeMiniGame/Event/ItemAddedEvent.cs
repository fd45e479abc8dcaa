/// <summary>
/// Event carrying the TwistmasTreeTarget whose decoration was cleared.
/// </summary>
public class ItemClearedEvent : IEvent
{
	public const string NAME = "ItemClearedEvent";
	public readonly TwistmasTreeTarget target;

	public ItemClearedEvent(TwistmasTreeTarget target)
	{
		this.target = target;
	}
	public string GetName()
	{
		return NAME;
	}
}
