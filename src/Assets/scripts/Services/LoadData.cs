/// <summary>
/// Pairs a version identifier with the path of a config to load.
/// </summary>
public class ConfigLoadData
{
	public readonly VersionID versionId;
	public readonly string configPath;

	public ConfigLoadData(VersionID versionId, string configPath)
	{
		this.versionId = versionId;
		this.configPath = configPath;
	}
}
