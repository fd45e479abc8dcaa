// Stand-in for Unity's download and upload handlers (UnityEngine.Networking), written for this project from its callers.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] Buffer;
        internal string ContentType;

        internal DownloadHandler() { }

        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        internal virtual byte[] GetData() { return Buffer; }

        /// <summary>Decoded with the charset of the response's Content-Type, UTF-8 otherwise.</summary>
        internal virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null || bytes.Length == 0 ? "" : TextEncoding().GetString(bytes);
        }

        private Encoding TextEncoding()
        {
            string charset = ContentType?.Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))?.Substring(8).Trim('"', ' ');
            if (!string.IsNullOrEmpty(charset))
            {
                try { return Encoding.GetEncoding(charset); }
                catch (ArgumentException) { }
            }
            return Encoding.UTF8;
        }

        /// <summary>Takes the finished response on the game's thread; returns an error text when the content can't be processed.</summary>
        internal virtual string Receive(UnityWebRequest request, WebResponse response)
        {
            Buffer = response.Body;
            ContentType = request.GetResponseHeader("Content-Type");
            return null;
        }

        public virtual void Dispose() { Buffer = null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    /// <summary>
    /// The served bundle is its folder as a zip archive; it is extracted to persistentDataPath/bundles/&lt;name&gt;
    /// (name = last segment of the URL) and opened from there. With a valid hash the folder is Unity's cache: a later
    /// request for the same name and hash opens it without downloading (the version is kept in &lt;name&gt;.hash beside it).
    /// The crc is not checked.
    /// </summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string _url;
        private readonly string _name;
        private readonly Hash128 _hash;

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            _url = url;
            _hash = hash;
            Uri uri;
            string path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? Uri.UnescapeDataString(uri.AbsolutePath) : url.Split('?', '#')[0];
            _name = Path.GetFileName(path.TrimEnd('/'));
            if (string.IsNullOrEmpty(_name)) _name = "bundle";
        }

        public AssetBundle assetBundle { get; private set; }

        internal override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
        internal override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }

        internal static string BundlesFolder { get { return Path.Combine(Application.persistentDataPath, "bundles"); } }
        private string Folder { get { return Path.Combine(BundlesFolder, _name); } }
        private string HashFile { get { return Folder + ".hash"; } }

        internal bool IsCached
        {
            get { return _hash.isValid && Directory.Exists(Folder) && File.Exists(HashFile) && File.ReadAllText(HashFile).Trim() == _hash.ToString(); }
        }

        internal override string Receive(UnityWebRequest request, WebResponse response)
        {
            if (response.Result != UnityWebRequest.Result.Success) return null;
            // The clash check here compares each loaded bundle's name with the last segment of
            // this request's URL. Unity instead refuses a bundle whose own contents match a bundle
            // that is already loaded.
            if (AssetBundle.GetAllLoadedAssetBundles().Any(b => b.name == _name))
                return "The AssetBundle '" + _url + "' can't be loaded because another AssetBundle with the same files is already loaded.";
            if (!response.FromCache)
            {
                string failure = Extract(response.Body);
                if (failure != null) return failure;
            }
            assetBundle = AssetBundle.LoadFromFile(Folder);
            return assetBundle == null ? "Failed to load the AssetBundle '" + _url + "' from " + Folder : null;
        }

        private string Extract(byte[] body)
        {
            ZipArchive archive;
            try
            {
                archive = new ZipArchive(new MemoryStream(body ?? new byte[0]), ZipArchiveMode.Read);
            }
            catch (InvalidDataException)
            {
                return "The data downloaded for the AssetBundle '" + _url + "' is not an AssetBundle (not a zip archive)";
            }
            using (archive)
            {
                ZipArchiveEntry[] files = archive.Entries.Where(e => !e.FullName.EndsWith("/")).ToArray();
                // An archive of the folder itself (all entries under one top directory) is unwrapped.
                string[] tops = files.Select(e => e.FullName.Replace('\\', '/')).Select(n => n.Contains('/') ? n.Substring(0, n.IndexOf('/') + 1) : "").Distinct().ToArray();
                string prefix = tops.Length == 1 ? tops[0] : "";
                string temp = Folder + ".download";
                if (Directory.Exists(temp)) Directory.Delete(temp, true);
                string root = Path.GetFullPath(temp) + Path.DirectorySeparatorChar;
                try
                {
                    Directory.CreateDirectory(temp);
                    foreach (ZipArchiveEntry entry in files)
                    {
                        string target = Path.GetFullPath(Path.Combine(temp, entry.FullName.Replace('\\', '/').Substring(prefix.Length)));
                        if (!target.StartsWith(root, StringComparison.Ordinal)) continue;
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
                catch (Exception e) when (e is InvalidDataException || e is IOException)
                {
                    Directory.Delete(temp, true);
                    return "Failed to decompress data for the AssetBundle '" + _url + "': " + e.Message;
                }
                if (File.Exists(HashFile)) File.Delete(HashFile);
                if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
                Directory.Move(temp, Folder);
                if (_hash.isValid) File.WriteAllText(HashFile, _hash.ToString());
            }
            return null;
        }

        public override void Dispose() { }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] Payload;
        internal UploadHandler() { }

        public byte[] data { get { return Payload; } }
        /// <summary>Sent as the Content-Type unless the request sets one; null means application/octet-stream.</summary>
        public string contentType { get; set; }

        public virtual void Dispose() { Payload = null; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { Payload = data == null ? null : (byte[])data.Clone(); }
    }
}
