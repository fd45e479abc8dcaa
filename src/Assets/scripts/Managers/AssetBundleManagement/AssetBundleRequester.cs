/// <summary>
/// Identifies one bundle request; Equals treats two requests as equal when both type and name
/// match, which lets the manager's queue skip repeated requests.
/// </summary>
public class AssetBundleRequester
{
    public readonly AssetBundleType bundleType;
    public readonly string bundleName;

    public AssetBundleRequester(AssetBundleType bundleType, string bundleName)
    {
        this.bundleType = bundleType;
        this.bundleName = bundleName;
    }

    public override bool Equals(object obj)
    {
        AssetBundleRequester bundleRequest = obj as AssetBundleRequester;
        return bundleRequest.bundleType == bundleType && bundleRequest.bundleName == bundleName;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
