// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking), written for this project from its callers.
// Requests really go out through HttpClient (see WebRequestTransport.cs) and complete on the game's frame loop.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HashSet<string> SystemHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "accept-charset", "access-control-request-headers", "access-control-request-method", "connection", "date",
            "dnt", "expect", "host", "keep-alive", "origin", "referer", "te", "trailer", "transfer-encoding", "upgrade",
            "via", "content-length", "x-unity-version"
        };

        private string _url;
        private string _method = "GET";
        private readonly List<KeyValuePair<string, string>> _requestHeaders = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> _responseHeaders;
        private UnityWebRequestAsyncOperation _operation;
        private bool _disposed;
        // Written by the transfer task, read by the frame loop (progress snapshot).
        internal long LiveReceived;
        internal long LiveTotal = -1;
        internal CancellationTokenSource Cancel;

        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, "DELETE"); }

        /// <summary>Like Unity's: the string is URL-encoded as form data; an empty string sends no body.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                request.uploadHandler = new UploadHandlerRaw(DataEncode(postData)) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));
        }

        public string url
        {
            get { return _url; }
            set { ThrowIfSent("URL"); _url = MakeInitialUrl(value); }
        }

        public string method
        {
            get { return _method; }
            set
            {
                ThrowIfSent("method");
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                _method = value.ToUpperInvariant();
            }
        }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        /// <summary>Seconds before the request is given up with "Request timeout"; 0 waits forever.</summary>
        public int timeout { get; set; }

        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public string error { get; private set; }
        public long responseCode { get; private set; } = -1;
        public ulong downloadedBytes { get; private set; }

        public float downloadProgress
        {
            get
            {
                if (_operation == null) return -1f;
                if (isDone) return 1f;
                long total = Interlocked.Read(ref LiveTotal);
                return total > 0 ? Mathf.Clamp01((float)downloadedBytes / total) : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (SystemHeaders.Contains(name)) throw new ArgumentException("Cannot override system-specified headers");
            ThrowIfSent("request headers");
            _requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetResponseHeader(string name)
        {
            string value = null;
            if (_responseHeaders != null && name != null) _responseHeaders.TryGetValue(name, out value);
            return value;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders == null ? null : new Dictionary<string, string>(_responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Starts the transfer; the returned operation turns done on a later frame, once the response has fully arrived.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            _operation = new UnityWebRequestAsyncOperation(this);
            WebRequestTransport.Start(this, new List<KeyValuePair<string, string>>(_requestHeaders));
            return _operation;
        }

        public void Abort()
        {
            if (_operation == null || isDone || !WebRequestTransport.Drop(this)) return;
            Cancel?.Cancel();
            Finish(new WebResponse { Result = Result.ConnectionError, Error = "Request aborted", Code = 0 });
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_operation != null && !isDone && WebRequestTransport.Drop(this)) Cancel?.Cancel();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            // The upload handler is disposed every time here. Unity has a
            // disposeUploadHandlerOnDispose property that can turn this off.
            uploadHandler?.Dispose();
        }

        /// <summary>Applies the finished transfer; called on the game's thread only.</summary>
        internal void Finish(WebResponse response)
        {
            if (isDone) return;
            responseCode = response.Code;
            _responseHeaders = response.Headers;
            result = response.Result;
            error = response.Error;
            downloadedBytes = (ulong)(response.Body?.Length ?? 0);
            if (downloadHandler != null && !_disposed)
            {
                string failure = downloadHandler.Receive(this, response);
                if (failure != null && result == Result.Success)
                {
                    result = Result.DataProcessingError;
                    error = failure;
                }
            }
            isDone = true;
            _operation.Complete();
        }

        internal void UpdateProgress() { downloadedBytes = (ulong)Math.Max(0, Interlocked.Read(ref LiveReceived)); }

        private void ThrowIfSent(string what)
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its " + what + " cannot be altered");
        }

        /// <summary>Unity's rule for a URL given without a scheme: http:// is put in front.</summary>
        private static string MakeInitialUrl(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            if (value.Contains("://") || Uri.TryCreate(value, UriKind.Absolute, out Uri _)) return value;
            return "http://" + value;
        }

        /// <summary>Unity's WWWTranscoder.DataEncode: form-data escaping, '+' for space.</summary>
        private static byte[] DataEncode(string text)
        {
            const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                if (b == (byte)' ') sb.Append('+');
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("X2"));
                else sb.Append((char)b);
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override float progress { get { return isDone ? 1f : Mathf.Max(0f, webRequest.downloadProgress); } }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }
    }
}
