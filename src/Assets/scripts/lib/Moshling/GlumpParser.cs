using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Reads the glumps (the moshlings' baddies) from the "glumps" config: { "glumps": [ { "id": 0, "name": "..." } ] }.
/// </summary>
public class GlumpParser
{
	public static Dictionary<int, GlumpInfo> Parse() {
		var glumps = new Dictionary<int, GlumpInfo>();
		var glumpsArray = JSON.Parse( Singleton<AssetBundleLibrary>.Instance.GetConfigText( "glumps" ) )["glumps"].AsArray;

		for( int i = 0; i < glumpsArray.Count; i++ ) {
			var glumpInfo = new GlumpInfo( glumpsArray[i]["id"].AsInt, glumpsArray[i]["name"].Value );
			glumps.Add( glumpInfo.glumpID, glumpInfo );
		}

		return glumps;
	}
}
