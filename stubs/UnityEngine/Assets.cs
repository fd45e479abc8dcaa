// Stand-in for the Unity engine's assets: Resources, AssetBundle (a bundle is a folder), TextAsset, and the art types
// (Texture, Texture2D, Sprite, AudioClip, Material, Shader, Font, RenderTexture) as blank placeholders with their
// names. Texture2D keeps real pixels. Written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }
        public string text
        {
            get
            {
                int start = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, start, _bytes.Length - start);
            }
        }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// mipChain is ignored and no mip levels are kept, where Unity builds them when mipChain is
        /// true; GetPixels with a level above 0 therefore throws here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color[Math.Max(0, width * height)];
        }

        internal override Object CopyAsset()
        {
            Texture2D copy = (Texture2D)base.CopyAsset();
            copy._pixels = (Color[])_pixels.Clone();
            return copy;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped to the edge, whatever wrapMode holds;
            // Unity repeats them when the wrap mode is Repeat.
            return _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color;
        }
        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
        /// <summary>The pixels of a mip level; only level 0 (the texture itself) is kept.</summary>
        public Color[] GetPixels(int miplevel)
        {
            if (miplevel != 0) throw new ArgumentException("Invalid mip level " + miplevel + ": the texture keeps no mip chain");
            return GetPixels();
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
        public Color32[] GetPixels32() { return _pixels.Select(c => (Color32)c).ToArray(); }
        public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public bool Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            _pixels = new Color[newWidth * newHeight];
            return true;
        }
        /// <summary>
        /// Empty here: the pixels live only in this array, while Unity uploads them to the GPU on
        /// Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture Unity reads from the screen; this stub writes clear
            // pixels instead.
            RenderTexture from = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, from == null ? Color.clear : from.Pixels.GetPixel((int)source.x + i, (int)source.y + j));
        }
        /// <summary>Reads a PNG file's pixels; false (and the texture unchanged) when the data is not a PNG it can read.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color[] pixels = PngCodec.Decode(data, out w, out h);
            if (pixels == null) return false;
            width = w;
            height = h;
            _pixels = pixels;
            return true;
        }
        /// <summary>The stand-in's codec writes PNG data for both; LoadImage reads it back.</summary>
        public byte[] EncodeToPNG() { return PngCodec.Encode(_pixels, width, height); }
        public byte[] EncodeToJPG(int quality) { return PngCodec.Encode(_pixels, width, height); }
    }

    public enum RenderTextureFormat { Default = 7 }

    public class RenderTexture : Texture
    {
        internal Texture2D Pixels;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; Pixels = new Texture2D(width, height); }
        /// <summary>
        /// Every call makes a new texture, and ReleaseTemporary and Release do nothing; Unity hands
        /// back pooled textures released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void Release() { }
    }

    /// <summary>
    /// The device's camera. What it sees is the host's part (PointCameraAt: a picture held up to it); while playing, each
    /// frame is that picture, 16 x 16 and blank until there is one, as a camera is before its first frame.
    /// </summary>
    public class WebCamTexture : Texture
    {
        private static Color32[] _view;
        private static int _viewWidth, _viewHeight;

        /// <summary>The host's part: what the camera sees from now on, rows from the bottom up (as GetPixels32 gives them).</summary>
        public static void PointCameraAt(Color32[] pixels, int width, int height)
        {
            if (pixels.Length != width * height) throw new ArgumentException("The picture holds " + pixels.Length + " pixels, not " + width + " x " + height);
            _view = (Color32[])pixels.Clone();
            _viewWidth = width;
            _viewHeight = height;
        }

        public bool isPlaying { get; private set; }
        /// <summary>
        /// True on every frame while playing once a picture is set; Unity gives true only on frames
        /// where the camera delivered a new image.
        /// </summary>
        public bool didUpdateThisFrame { get { return isPlaying && _view != null; } }
        public float requestedFPS { get; set; }
        /// <summary>
        /// Fixed at 0 and false: the picture is never rotated or mirrored here, as a device
        /// camera's may be in Unity.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        public override int width { get { return isPlaying && _view != null ? _viewWidth : 16; } set { } }
        public override int height { get { return isPlaying && _view != null ? _viewHeight : 16; } set { } }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public Color32[] GetPixels32() { return GetPixels32(null); }
        /// <summary>The current frame, written into colors when it is given and large enough.</summary>
        public Color32[] GetPixels32(Color32[] colors)
        {
            int size = width * height;
            if (colors == null || colors.Length < size) colors = new Color32[size];
            if (isPlaying && _view != null) Array.Copy(_view, colors, size);
            else Array.Clear(colors, 0, size);
            return colors;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Centered on zero whatever the pivot; in Unity the bounds' center shifts with the pivot
        /// and is zero only for a middle pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Contains(Vector3 point) { return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples { get; set; }
    }

    public class Font : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Always a new shader with that name; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; _properties = new Dictionary<string, object>(source._properties); }
        internal override Object CopyAsset() { return new Material(this); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { _properties[name] = value; }
        public Color GetColor(string name) { object v; return _properties.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { _properties[name] = value; }
        public float GetFloat(string name) { object v; return _properties.TryGetValue(name, out v) ? (float)v : 0f; }
        public void SetTexture(string name, Texture value) { _properties[name] = value; }
        public Texture GetTexture(string name) { object v; return _properties.TryGetValue(name, out v) ? (Texture)v : null; }
        /// <summary>
        /// True only for properties set on this material; in Unity it depends on what the shader
        /// declares.
        /// </summary>
        public bool HasProperty(string name) { return _properties.ContainsKey(name); }
    }

    public struct Hash128
    {
        private readonly string _text;
        private Hash128(string text) { _text = text; }
        /// <summary>
        /// Keeps the text as given, with no check that it is hexadecimal; Unity parses it into a
        /// 128-bit value.
        /// </summary>
        public static Hash128 Parse(string hashString) { return new Hash128(hashString ?? ""); }
        public bool isValid { get { return !string.IsNullOrEmpty(_text); } }
        public override string ToString() { return _text ?? "00000000000000000000000000000000"; }
    }

    /// <summary>Unity's cache of downloaded bundles: persistentDataPath/bundles/&lt;name&gt; with its version in &lt;name&gt;.hash.</summary>
    public static class Caching
    {
        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            string folder = Path.Combine(Networking.DownloadHandlerAssetBundle.BundlesFolder, assetBundleName);
            if (Directory.Exists(folder) && File.Exists(folder + ".hash"))
                outCachedVersions.Add(Hash128.Parse(File.ReadAllText(folder + ".hash").Trim()));
        }
    }

    /// <summary>Turns files and registered assets into the types the game asks for.</summary>
    internal static class AssetFiles
    {
        private static readonly string[] TextExtensions = { ".json", ".txt", ".csv", ".xml", ".bytes", "" };

        internal static string FindFile(string folder, string assetName)
        {
            if (!Directory.Exists(folder)) return null;
            string wanted = Path.GetFileName(assetName);
            foreach (string file in Directory.GetFiles(folder))
            {
                string fileName = Path.GetFileName(file);
                if (string.Equals(fileName, wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(file), wanted, StringComparison.OrdinalIgnoreCase)) return file;
            }
            return null;
        }

        internal static Object Load(string registryName, string folder, string assetName, Type type)
        {
            Object registered = Engine.CreateRegisteredAsset(registryName, assetName);
            if (registered != null && (type == null || type.IsInstanceOfType(registered))) return registered;
            string file = FindFile(folder, assetName);
            bool isText = file != null && TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
            if ((type == null || type == typeof(Object) || type == typeof(TextAsset)) && isText)
                return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            if (type == null || type == typeof(Object))
                return file != null ? Placeholder(typeof(Texture2D), assetName, file) : null;
            if (type == typeof(TextAsset)) return null;
            return Placeholder(type, assetName, file);
        }

        internal static Object Placeholder(Type type, string assetName, string file)
        {
            string name = Path.GetFileNameWithoutExtension(assetName);
            if (type == typeof(GameObject))
            {
                GameObject prefab = Engine.CreatePrefab(name);
                return prefab;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Engine.CreatePrefab(name);
                return prefab.AddComponent(type);
            }
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D texture = new Texture2D(2, 2);
                if (file != null) texture.LoadImage(File.ReadAllBytes(file));
                texture.name = name;
                return texture;
            }
            if (type == typeof(Sprite))
            {
                Texture2D texture = (Texture2D)Placeholder(typeof(Texture2D), assetName, file);
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            Object placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }
    }

    public static class Resources
    {
        private static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, null); }
        public static Object Load(string path, Type type)
        {
            string folder = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            // With no matching file, a request for a type other than Object or TextAsset still
            // gets a blank placeholder (a 2 x 2 texture for Texture2D); Unity returns null for a
            // missing asset.
            return AssetFiles.Load("resources", folder, path, type);
        }
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Completed(new AsyncOperation()); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    /// <summary>A bundle is a folder of files; its assets are its files and what the host registered under its name.</summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        internal string Folder;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path)) return null;
            string bundleName = Path.GetFileName(path.TrimEnd('/', '\\'));
            if (_loaded.Any(b => b.name == bundleName))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle { Folder = path, name = bundleName };
            _loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // The bundle is loaded during this call, before the request is returned; in Unity it
            // loads over later frames.
            return AsyncOperation.Completed(new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) });
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return _loaded.ToArray(); }

        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
        public Object LoadAsset(string assetName) { return LoadAsset(assetName, null); }
        public Object LoadAsset(string assetName, Type type) { return AssetFiles.Load(name, Folder, assetName, type); }

        public AssetBundleRequest LoadAssetAsync<T>(string assetName) where T : Object
        {
            return AsyncOperation.Completed(new AssetBundleRequest { asset = LoadAsset<T>(assetName) });
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return GetAllAssetNames().Select(n => LoadAsset(n, typeof(T)) as T).Where(a => a != null).ToArray();
        }

        public string[] GetAllAssetNames()
        {
            // Plain file names; Unity returns lowercase asset paths.
            return Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public bool Contains(string assetName) { return AssetFiles.FindFile(Folder, assetName) != null; }

        /// <summary>
        /// unloadAllLoadedObjects is ignored: assets already loaded from the bundle stay usable,
        /// where Unity destroys them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            _loaded.Remove(this);
            _destroyed = true;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in _loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }
    }
}
