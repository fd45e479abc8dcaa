/*
 * Event reporting whether a launched ball hit a target, with that target's index, or -1 by default
 * on a miss.
 */
using UnityEngine;
public class BallLandedEvent : IEvent
{
	public const string NAME = "BallLandedEvent";
	public readonly bool success;
	public readonly int targetIndex;

	public BallLandedEvent(bool success, int targetIndex = -1)
	{
		this.success = success;
		this.targetIndex = targetIndex;
	}
	public string GetName()
	{
		return NAME;
	}
}
