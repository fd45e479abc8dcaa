/// <summary>
/// A moshling designed by a player (the adopted moshling and the friends added by code).
/// Saved in CUSTOM_MOSHLINGS as "id#name#floating#species1#species2#likes#dislikes#customType#colourMap#code".
/// </summary>
public class CustomMoshlingInfo : MoshlingInfo
{
	public const string SET_NAME = "Friendlies";
	private const char SEPARATOR = '#';

	public readonly int speciesPart1;
	public readonly int speciesPart2;
	public readonly int likesID;
	public readonly int dislikesID;
	public readonly int customType;
	public readonly int colourMapID;

	public override bool isCustomMoshling { get { return true; } }

	/// <summary>
	/// Only a moshling with a non-empty code counts as awarded from a code; the base sets code to
	/// "" before this constructor replaces it.
	/// </summary>
	public override bool awardedFromCode { get { return !string.IsNullOrEmpty( code ); } }

	/// <summary>
	/// Rarity is 0, it is never a super moshling and its set is Friendlies; species and food names
	/// are looked up in the localization here, so they keep the language active at construction.
	/// </summary>
	public CustomMoshlingInfo( int moshlingID, string moshlingName, bool floating,
		int speciesPart1, int speciesPart2, int likesID, int dislikesID,
		int customType, int colourMapID, string code )
		: base( moshlingID, moshlingName, floating, 0, false, SET_NAME,
			GetSpecies( speciesPart1, speciesPart2 ), GetFoodName( likesID ), GetFoodName( dislikesID ) ) {
		this.speciesPart1 = speciesPart1;
		this.speciesPart2 = speciesPart2;
		this.likesID = likesID;
		this.dislikesID = dislikesID;
		this.customType = customType;
		this.colourMapID = colourMapID;
		this.code = code;
		// The art of a custom moshling is its model and its colour: custom<type>-<colour>, colours counted from 1.
		this.filename = string.Format( "custom{0}-{1}", customType, colourMapID + 1 );
	}

	/// <summary>
	/// Joins the two localized halves with a space: parts 2 and 5 give the text of
	/// moshling_custom_species_first_2, a space, then the text of moshling_custom_species_second_5.
	/// </summary>
	private static string GetSpecies( int speciesPart1, int speciesPart2 ) {
		return string.Format( "{0} {1}",
			LocalizationManager.GetText( string.Format( "moshling_custom_species_first_{0}", speciesPart1 ) ),
			LocalizationManager.GetText( string.Format( "moshling_custom_species_second_{0}", speciesPart2 ) ) );
	}

	/// <summary>
	/// Food ids are padded to two digits, so 7 gives the key room_food_07.
	/// </summary>
	private static string GetFoodName( int foodID ) {
		return LocalizationManager.GetText( string.Format( "room_food_{0}", foodID.ToString( "D2" ) ) );
	}

	/// <summary>
	/// Writes the ten fields in the order Deserialize reads them back; floating becomes True or
	/// False, which bool.Parse accepts.
	/// </summary>
	public string Serialize() {
		return string.Join( SEPARATOR.ToString(), new string[] {
			moshlingID.ToString(),
			moshlingName,
			floating.ToString(),
			speciesPart1.ToString(),
			speciesPart2.ToString(),
			likesID.ToString(),
			dislikesID.ToString(),
			customType.ToString(),
			colourMapID.ToString(),
			code
		} );
	}

	public static CustomMoshlingInfo Deserialize( string serializedData ) {
		// Fewer than nine fields, or a field that is not a number or a boolean, throws from the
		// indexing or from Parse.
		string[] data = serializedData.Split( SEPARATOR );
		// The cloud copy trims empty trailing fields (an empty code).
		string code = data.Length > 9 ? data[9] : "";
		return new CustomMoshlingInfo(
			int.Parse( data[0] ),
			data[1],
			bool.Parse( data[2] ),
			int.Parse( data[3] ),
			int.Parse( data[4] ),
			int.Parse( data[5] ),
			int.Parse( data[6] ),
			int.Parse( data[7] ),
			int.Parse( data[8] ),
			code );
	}
}
