/// <summary>
/// Holds a glump's id and name, with its filename derived from the name by MoshlingLoader.
/// </summary>
public class GlumpInfo
{
	public readonly int glumpID;
	public readonly string glumpName;
	public readonly string filename;

	public GlumpInfo( int glumpID, string glumpName ) {
		this.glumpID = glumpID;
		this.glumpName = glumpName;
		this.filename = MoshlingLoader.FormatFileName( glumpName );
	}
}
