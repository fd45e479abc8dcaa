/*
 * Tracks one moshling's ownership state for the library: whether it was obtained and how many
 * copies are held. It logs and reports duplicates of custom or super moshlings on load, and
 * serializes its state to the "id#amount" form that the library's CSV uses.
 */
using UnityEngine;
using System.Collections.Generic;


public class MoshlingModel
{
    public readonly MoshlingInfo moshlingInfo;
	public MoshlingNeed moshlingNeed;
	public ItemModel foodRequested;

	public ItemModel MoshlingItemModel { get; private set; } 
	public bool Obtained { get; private set; }
    /// <summary>
    /// Starts at 0. No shown code resets Obtained to false, even if Amount falls.
    /// </summary>
    public int Amount { get; private set; }

    public MoshlingModel(MoshlingInfo info )
    {
		Amount = 0;
		moshlingInfo = info;
		moshlingNeed = MoshlingNeed.NONE;
		MoshlingItemModel = new MoshlingItemModel( this );
    }

	public void InitObtained(int amount)
    {
		// A custom ID or a super moshling with more than one copy is logged and reported, but the
		// amount is still applied.
		if (moshlingInfo.moshlingID >= MoshlingLibrary.CUSTOM_MOSHLING_START_INDEX && amount > 1) {
			Debug.LogError ("You have a duplicate Friendlies");
			Singleton<EventManager>.Instance.TriggerEvent(
				new FacebookAnalyticEvent( AnalyticNames.DuplicateFriendlies, new Dictionary<string, object>{{ "duplicateFriendlies", amount }}, null ));
		}
        if (moshlingInfo.isSuperMoshling && amount > 1)
        {
			Debug.LogError("You have a duplicate isSuperMoshling");
			Singleton<EventManager>.Instance.TriggerEvent(
				new FacebookAnalyticEvent( AnalyticNames.DuplicateFriendlies, new Dictionary<string, object>{{ "duplicateSuperMoshling", amount }}, null ));
        }
        Obtained = true;
		Amount = amount;
	}

    public void AddObtained()
    {
        Obtained = true;
		Amount += 1;
    }

	/// <summary>
	/// Has no lower bound; callers such as the library only call it when Amount is above 1.
	/// </summary>
	public void DecreaseAmount() {
		this.Amount = this.Amount - 1;
	}

	public string SerializeSaveData()
	{
		// Argument 0 is the separator, giving for example "42#3" for ID 42 with 3 copies.
		return string.Format( "{1}{0}{2}", '#', moshlingInfo.moshlingID, Amount );
	}
		
}
