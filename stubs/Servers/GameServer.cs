// Stand-in for the servers the game talks to over HTTP, written for this project: the game's own servers named by
// UrlValues (game-api.example: server date, redemption counts, what a moshling code gives, custom moshlings registered; moshling-bundles.example:
// downloadable asset bundles; minigame-assets.example, moshimail.example, videos.example: files; save-files.example: not found;
// gallery-assets.example: the Googenheim gallery store) and Firebase (firebase-auth.example: Auth REST API,
// save-data.example: Realtime Database REST API, see FirebaseAuthService and FirebaseDatabaseService).
// The UnityWebRequest stand-in sends every http(s) request here (GAME_SERVER_URL = Url) with its path and query and the
// host it named in the Host header; requests for the licence service are handed to LicenseServer.
// It answers from what it is sent and what the host (play/ or a test) gives it; everything is kept in memory.
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class GameServer : IDisposable
    {
        public const string GameApiHost = "game-api.example";
        public const string BundlesHost = "moshling-bundles.example";
        public const string MinigamesHost = "minigame-assets.example";
        public const string MailsHost = "moshimail.example";
        public const string VideosHost = "videos.example";
        public const string SaveFilesHost = "save-files.example";
        public const string GalleryHost = "gallery-assets.example";
        public const string FirebaseAuthHost = FirebaseAuthService.Host;
        public const string FirebaseDatabaseHost = FirebaseDatabaseService.Host;

        private readonly object _lock = new object();
        private readonly FirebaseAuthService _auth;
        private readonly FirebaseDatabaseService _database;
        private readonly Dictionary<string, string> _moshlingCodes = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>The digits of the code a registered custom moshling is given.</summary>
        public const int CustomCodeLength = 8;

        private readonly Dictionary<string, int> _redemptionCounts = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<string, byte[]> _galleryFiles = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        private HttpListener _listener;
        private Task _loop;
        private DateTime? _time;

        public GameServer()
        {
            _auth = new FirebaseAuthService(_lock);
            _database = new FirebaseDatabaseService(_lock, _auth);
        }

        /// <summary>The base address it answers on, e.g. http://127.0.0.1:5081 (what GAME_SERVER_URL is set to).</summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts answering on 127.0.0.1; port 0 picks a free port. (HttpListener matches its prefixes against the Host
        /// header, so it listens with a wildcard prefix and answers only requests coming from this machine.)
        /// </summary>
        public void Start(int port = 0)
        {
            if (_listener != null) throw new InvalidOperationException("The server is already started");
            for (int attempt = 0; ; attempt++)
            {
                int chosen = port != 0 ? port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://+:{0}/", chosen));
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                    listener.Close();
                    continue;
                }
                _listener = listener;
                Url = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}", chosen);
                break;
            }
            _loop = Task.Run(ServeLoop);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // ---- What the host gives it ------------------------------------------------------------------------------

        /// <summary>The date the server gives (UTC); null (the default) is the real clock.</summary>
        public DateTime? Time
        {
            get { lock (_lock) return _time; }
            set { lock (_lock) _time = value; }
        }

        /// <summary>
        /// What a code gives when the game looks it up (GET UrlValues.MOSHLING_GET_URL): a JSON object such as
        /// {"customMoshling":{"name":..,"species1":..,"species2":..,"moshling":..,"colorMap":..,"likes":[..],"dislikes":[..]}},
        /// {"specificMoshling":{"id":..}}, {"furnitureItem":{"id":..}} or {"foodItem":{"id":..}}.
        /// </summary>
        public void AddRedemptionCode(string code, string json)
        {
            System.Text.Json.Nodes.JsonNode.Parse(json); // refuses what is not JSON
            lock (_lock) _moshlingCodes[code] = json;
        }

        /// <summary>How many times a code was redeemed (POST {REDEMPTION_ENDPOINT}/moshling/redeem/{code}).</summary>
        public int GetRedemptionCount(string code)
        {
            lock (_lock) return _redemptionCounts.TryGetValue(code, out int count) ? count : 0;
        }

        /// <summary>Folder holding the downloadable bundles, one folder (served as a zip archive) or file per bundle name.</summary>
        public string BundleFolder { get; set; }

        /// <summary>Folder holding the minigame files, by minigame folder ("egghunt/…").</summary>
        public string MinigameFolder { get; set; }

        /// <summary>Folder holding the mail feed (moshimail.json) and the mail images.</summary>
        public string MailFolder { get; set; }

        /// <summary>Folder holding the videos.</summary>
        public string VideoFolder { get; set; }

        /// <summary>A file of the gallery store, by its path ("googenheim2/gallery/img/01.jpg").</summary>
        public void AddGalleryFile(string path, byte[] data)
        {
            lock (_lock) _galleryFiles[path.TrimStart('/')] = (byte[])data.Clone();
        }

        /// <summary>A file of the gallery store (one the game uploaded, or one added); null when there is none.</summary>
        public byte[] GetGalleryFile(string path)
        {
            lock (_lock) return _galleryFiles.TryGetValue(path.TrimStart('/'), out byte[] data) ? (byte[])data.Clone() : null;
        }

        /// <summary>Creates a Firebase account (such as the shared account the game signs in with when anonymous); returns its id.</summary>
        public string AddAccount(string email, string password, bool emailVerified = true)
        {
            return _auth.AddAccount(email, password, emailVerified);
        }

        /// <summary>Whether an account holds this email.</summary>
        public bool HasAccount(string email)
        {
            return _auth.HasAccount(email);
        }

        /// <summary>The emails Firebase Auth sent (address verification, password reset), oldest first.</summary>
        public List<SentEmail> SentEmails
        {
            get { return _auth.SentEmails; }
        }

        /// <summary>What following the link of a verification email does: the account's email becomes verified.</summary>
        public bool ConfirmEmail(string oobCode)
        {
            return _auth.ConfirmEmail(oobCode);
        }

        /// <summary>The JSON the Realtime Database holds at a path ("null" when nothing), as a GET would give it.</summary>
        public string ReadDatabase(string path)
        {
            return _database.Read(path);
        }

        /// <summary>Replaces what the Realtime Database holds at a path, as a PUT would.</summary>
        public void WriteDatabase(string path, string json)
        {
            _database.Write(path, json);
        }

        // ---- Serving -------------------------------------------------------------------------------------------

        private async Task ServeLoop()
        {
            HttpListener listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                if (!IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address))
                {
                    context.Response.Abort();
                    return;
                }
                ServerRequest request = ServerRequest.From(context.Request);
                ServerResponse response;
                try
                {
                    response = Answer(request);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[GameServer] " + request.Method + " " + request.Host + request.Path + " : " + e);
                    response = ServerResponse.Error(500, e.Message);
                }
                response.WriteTo(context.Response);
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // the client went away
            }
        }

        private ServerResponse Answer(ServerRequest request)
        {
            switch (request.Host)
            {
                case LicenseServer.Host: return AnswerLicence(request);
                case FirebaseAuthHost: return _auth.Answer(request);
                case FirebaseDatabaseHost: return _database.Answer(request);
                case GameApiHost: return AnswerGameApi(request);
                case BundlesHost: return AnswerBundle(request);
                case MinigamesHost: return AnswerFile(MinigameFolder, request, 1);
                case MailsHost: return AnswerFile(MailFolder, request, 0);
                case VideosHost: return AnswerFile(VideoFolder, request, 0);
                case SaveFilesHost: return ServerResponse.NotFound(request);
                case GalleryHost: return AnswerGallery(request);
                default: return ServerResponse.Error(404, "no such host: " + request.Host);
            }
        }

        // game-api.example: GET /date, GET /redemptions/{code}, GET /moshling/{code}, POST /moshling/register, POST /moshling/redeem/{code}
        private ServerResponse AnswerGameApi(ServerRequest request)
        {
            string[] segments = request.Segments;
            if (request.Method == "GET" && segments.Length == 1 && segments[0] == "date")
            {
                DateTime now = Time ?? DateTime.UtcNow;
                return ServerResponse.Text(200, now.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
            }
            if (request.Method == "GET" && segments.Length == 2 && segments[0] == "redemptions")
            {
                return ServerResponse.Text(200, GetRedemptionCount(segments[1]).ToString(CultureInfo.InvariantCulture));
            }
            if (request.Method == "GET" && segments.Length == 2 && segments[0] == "moshling")
            {
                lock (_lock)
                {
                    if (_moshlingCodes.TryGetValue(segments[1], out string json)) return ServerResponse.Json(200, json);
                }
                return ServerResponse.Json(404, "{\"error\":\"Unknown code\"}");
            }
            if (request.Method == "POST" && segments.Length == 2 && segments[0] == "moshling" && segments[1] == "register")
            {
                return RegisterCustomMoshling(request);
            }
            if (request.Method == "POST" && segments.Length == 3 && segments[0] == "moshling" && segments[1] == "redeem")
            {
                lock (_lock)
                {
                    if (!_moshlingCodes.ContainsKey(segments[2])) return ServerResponse.Json(404, "{\"error\":\"Unknown code\"}");
                    _redemptionCounts.TryGetValue(segments[2], out int count);
                    _redemptionCounts[segments[2]] = ++count;
                    return ServerResponse.Json(200, "{\"code\":" + ServerResponse.Quote(segments[2]) + ",\"redemptions\":" + count + "}");
                }
            }
            return ServerResponse.Error(404, "no such endpoint: " + request.Method + " " + request.Path);
        }

        // A player's new custom moshling ({"customMoshling":{..}}) kept under a new code of CustomCodeLength digits, which
        // GET /moshling/{code} then gives to whoever enters it
        private ServerResponse RegisterCustomMoshling(ServerRequest request)
        {
            System.Text.Json.Nodes.JsonNode body;
            try
            {
                body = System.Text.Json.Nodes.JsonNode.Parse(request.BodyText);
            }
            catch (System.Text.Json.JsonException)
            {
                body = null;
            }
            if (!(body is System.Text.Json.Nodes.JsonObject) || !(body["customMoshling"] is System.Text.Json.Nodes.JsonObject))
                return ServerResponse.Json(400, "{\"error\":\"A customMoshling object is expected\"}");
            lock (_lock)
            {
                string code;
                do code = RandomNumberGenerator.GetString("0123456789", CustomCodeLength); while (_moshlingCodes.ContainsKey(code));
                _moshlingCodes[code] = body.ToJsonString();
                return ServerResponse.Json(200, "{\"code\":" + ServerResponse.Quote(code) + "}");
            }
        }

        // moshling-bundles.example/{version}/{platform}/{bundle}: a bundle folder as a zip archive of that folder, or a file
        private ServerResponse AnswerBundle(ServerRequest request)
        {
            string[] segments = request.Segments;
            if (request.Method != "GET" || segments.Length != 3) return ServerResponse.NotFound(request);
            string name = segments[2];
            string path = Inside(BundleFolder, name);
            if (path == null) return ServerResponse.NotFound(request);
            if (name == "_AssetBundleList" && !File.Exists(path)) return ServerResponse.Json(200, BundleList());
            if (Directory.Exists(path)) return new ServerResponse(200, "application/zip", ZipFolder(path, name));
            if (File.Exists(path)) return new ServerResponse(200, "application/octet-stream", File.ReadAllBytes(path));
            return ServerResponse.NotFound(request);
        }

        // The list of the bundles the folder holds, each with a hash of its content, as the build publishes it
        private string BundleList()
        {
            List<string> entries = new List<string>();
            foreach (string path in Directory.GetFileSystemEntries(BundleFolder).OrderBy(p => p, StringComparer.Ordinal))
            {
                IEnumerable<string> files = Directory.Exists(path)
                    ? Directory.GetFiles(path, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
                    : new[] { path };
                using (IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
                {
                    foreach (string file in files)
                    {
                        hash.AppendData(Encoding.UTF8.GetBytes(Path.GetRelativePath(path, file)));
                        hash.AppendData(File.ReadAllBytes(file));
                    }
                    string name = Path.GetFileName(path).ToLowerInvariant();
                    entries.Add("{\"name\":" + ServerResponse.Quote(name) + ",\"hash\":\"" + Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant() + "\"}");
                }
            }
            return "{\"bundles\":[" + string.Join(",", entries) + "]}";
        }

        private static byte[] ZipFolder(string folder, string name)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string entryName = name + "/" + Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                    archive.CreateEntryFromFile(file, entryName);
                }
            }
            return zip.ToArray();
        }

        // A file under a folder given by the host; the first skippedSegments of the path (the app version) are not part of it
        private static ServerResponse AnswerFile(string folder, ServerRequest request, int skippedSegments)
        {
            string[] segments = request.Segments;
            if (request.Method != "GET" || segments.Length <= skippedSegments) return ServerResponse.NotFound(request);
            string path = Inside(folder, string.Join("/", segments, skippedSegments, segments.Length - skippedSegments));
            if (path == null || !File.Exists(path)) return ServerResponse.NotFound(request);
            return new ServerResponse(200, ContentType(path), File.ReadAllBytes(path));
        }

        // licence.example: the licence stand-in's answer (a check is always refused), with its own content type
        private static ServerResponse AnswerLicence(ServerRequest request)
        {
            string json = LicenseServer.Answer(request.Method, request.Url.PathAndQuery, out int status);
            return new ServerResponse(status, "application/json", Encoding.UTF8.GetBytes(json));
        }

        // gallery-assets.example: a store of files by path, read with GET and written with PUT (as the art uploads are)
        private ServerResponse AnswerGallery(ServerRequest request)
        {
            string path = string.Join("/", request.Segments);
            if (path.Length == 0) return ServerResponse.NotFound(request);
            lock (_lock)
            {
                if (request.Method == "PUT" || request.Method == "POST")
                {
                    _galleryFiles[path] = request.Body;
                    return ServerResponse.Json(200, "{\"path\":" + ServerResponse.Quote(path) + ",\"size\":" + request.Body.Length + "}");
                }
                if (request.Method == "GET" && _galleryFiles.TryGetValue(path, out byte[] data))
                    return new ServerResponse(200, ContentType(path), data);
            }
            return ServerResponse.NotFound(request);
        }

        /// <summary>The full path of a relative path under a folder; null when it is not under it (or there is no folder).</summary>
        private static string Inside(string folder, string relative)
        {
            if (string.IsNullOrEmpty(folder)) return null;
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, relative));
            return path.StartsWith(root, StringComparison.Ordinal) ? path : null;
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".txt": return "text/plain; charset=utf-8";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }

        public void Dispose()
        {
            HttpListener listener = _listener;
            if (listener == null) return;
            _listener = null;
            if (listener.IsListening) listener.Stop();
            listener.Close();
            try { _loop?.Wait(1000); } catch (AggregateException) { }
        }
    }

    /// <summary>An email Firebase Auth sent: VERIFY_EMAIL or PASSWORD_RESET, to an address, with the code of its link.</summary>
    public sealed class SentEmail
    {
        public string RequestType { get; internal set; }
        public string Email { get; internal set; }
        public string OobCode { get; internal set; }
    }

    /// <summary>A request as the services see it: the host it named, its path split in decoded segments, its query and body.</summary>
    internal sealed class ServerRequest
    {
        internal string Method;
        internal string Host;
        internal Uri Url;
        internal string Path;
        internal string[] Segments;
        internal Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.Ordinal);
        internal Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal byte[] Body;

        internal string BodyText { get { return Encoding.UTF8.GetString(Body); } }

        internal static ServerRequest From(HttpListenerRequest request)
        {
            ServerRequest result = new ServerRequest { Method = request.HttpMethod.ToUpperInvariant() };
            string host = request.Headers["Host"] ?? "";
            int colon = host.IndexOf(':');
            result.Host = (colon >= 0 ? host.Substring(0, colon) : host).ToLowerInvariant();

            result.Url = request.Url;
            string raw = request.RawUrl ?? "/";
            int query = raw.IndexOf('?');
            result.Path = query >= 0 ? raw.Substring(0, query) : raw;
            result.Segments = result.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (query >= 0)
            {
                foreach (string pair in raw.Substring(query + 1).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int equals = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString((equals >= 0 ? pair.Substring(0, equals) : pair).Replace('+', ' '));
                    string value = equals >= 0 ? Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' ')) : "";
                    result.Query[key] = value;
                }
            }
            foreach (string key in request.Headers.AllKeys)
                if (key != null) result.Headers[key] = request.Headers[key];

            MemoryStream body = new MemoryStream();
            if (request.HasEntityBody) request.InputStream.CopyTo(body);
            result.Body = body.ToArray();
            return result;
        }
    }

    internal sealed class ServerResponse
    {
        private readonly int _status;
        private readonly string _contentType;
        private readonly byte[] _body;

        internal ServerResponse(int status, string contentType, byte[] body)
        {
            _status = status;
            _contentType = contentType;
            _body = body;
        }

        internal static ServerResponse Json(int status, string json)
        {
            return new ServerResponse(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        internal static ServerResponse Text(int status, string text)
        {
            return new ServerResponse(status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        internal static ServerResponse NotFound(ServerRequest request)
        {
            return Error(404, "not found: " + request.Method + " " + request.Host + request.Path);
        }

        /// <summary>An error answered as {"error":"message"}.</summary>
        internal static ServerResponse Error(int status, string message)
        {
            return Json(status, "{\"error\":" + Quote(message) + "}");
        }

        internal static string Quote(string text)
        {
            return System.Text.Json.JsonSerializer.Serialize(text ?? "");
        }

        internal void WriteTo(HttpListenerResponse response)
        {
            response.StatusCode = _status;
            response.ContentType = _contentType;
            response.ContentLength64 = _body.Length;
            response.OutputStream.Write(_body, 0, _body.Length);
            response.Close();
        }
    }
}
