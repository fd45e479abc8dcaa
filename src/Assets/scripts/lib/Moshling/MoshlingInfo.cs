/// <summary>
/// Describes one moshling: its id, name, floating flag, rarity, set, and its species, likes and
/// dislikes strings, all fixed at construction. Filename starts out derived from the name by
/// MoshlingLoader and code starts out empty, and subclasses may overwrite both through their
/// protected setters, as CustomMoshlingInfo does. Source starts as UNKNOWN and is the one value any
/// caller can change later, through SetSource.
/// </summary>
public class MoshlingInfo
{
	public readonly int moshlingID;
	public readonly string moshlingName;
	public readonly bool floating;
	public readonly int rarity;
	public readonly bool isSuperMoshling;
	public readonly string setName;
	public readonly string species;
	public readonly string likes;
	public readonly string dislikes;

	public string filename { get; protected set; }
	public string code { get; protected set; }
	public MoshlingSource source { get; private set; }

	public virtual bool isCustomMoshling { get { return false; } }

	// Moshlings redeemed from a code keep that code (shown in the info popup and the shop).
	public virtual bool awardedFromCode { get { return false; } }

	public MoshlingInfo( int moshlingID, string moshlingName, bool floating, int rarity, bool isSuperMoshling,
		string setName, string species, string likes, string dislikes ) {
		this.moshlingID = moshlingID;
		this.moshlingName = moshlingName;
		this.floating = floating;
		this.rarity = rarity;
		this.isSuperMoshling = isSuperMoshling;
		this.setName = setName;
		this.species = species;
		this.likes = likes;
		this.dislikes = dislikes;
		this.filename = MoshlingLoader.FormatFileName( moshlingName );
		this.code = "";
		this.source = MoshlingSource.UNKNOWN;
	}

	public void SetSource( MoshlingSource source ) {
		this.source = source;
	}
}
