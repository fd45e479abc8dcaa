/// <summary>
/// A file to upload to the cloud store (S3Interface): its name or local path, and its bytes.
/// </summary>
public class UploadableAsset
{
    public readonly string fileName;
    public readonly byte[] data;

    public UploadableAsset(string fileName, byte[] data)
    {
        this.fileName = fileName;
        this.data = data;
    }
}
