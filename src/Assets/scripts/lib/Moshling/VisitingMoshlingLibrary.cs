/*
 * Redirects the library's persistence hooks when viewing another player's collection. Custom
 * moshling and favourite data come from the constructor, bonds load empty, saves are dropped with
 * only a log line, and the redemption count is kept in memory.
 */
using UnityEngine;

public class VisitingMoshlingLibrary : MoshlingLibrary
{
	private int _adoptedMoshlingRedemptionsCount;
	private string _serializedCustomMoshlingsData;
	private string _favouriteMoshling;

	/// <summary>
	/// IsVisiting is set after the base constructor runs; Init reads this instance's data through
	/// the overrides.
	/// </summary>
	public VisitingMoshlingLibrary(string serializedCustomMoshlingsData, string favouriteMoshling)  {
		_serializedCustomMoshlingsData = serializedCustomMoshlingsData;
		_favouriteMoshling = favouriteMoshling;
		IsVisiting = true;
	}
		
	/// <summary>
	/// Both SaveData overloads only log, so no change made while visiting is stored.
	/// </summary>
	protected override void SaveData( PersistanceKey persistanceKey, string[] value ) {
		Debug.Log( "Just visiting, so don't save data..." );
	}

	protected override void SaveData( PersistanceKey persistanceKey, string value ) {
		Debug.Log( "Just visiting, so don't save data..." );
	}

	protected override string GetCustomMoshlingsStringData() {
		return _serializedCustomMoshlingsData;
	}

	/// <summary>
	/// Returns an empty string, so bondModels starts empty and ParseCustomMoshlings creates a fresh
	/// bond for each custom moshling.
	/// </summary>
	protected override string GetMoshlingBondsStringData() {
		return "";
	}

	protected override string GetFavouriteStringData() {
		return _favouriteMoshling;
	}

	/// <summary>
	/// Kept only in this instance; it starts at 0 and is lost with it.
	/// </summary>
	public override void SaveAdoptedMoshlingRedemptionsCount( int redemptionCount ) {
		_adoptedMoshlingRedemptionsCount = redemptionCount;
	}

	/// <summary>
	/// The num times we have redeemed an adopted moshling code. This ensures our new codes random (pick from 3 shapes)
	/// </summary>
	public override int GetAdoptedMoshlingRedemptionsCount() {
		return _adoptedMoshlingRedemptionsCount;
	}

}
