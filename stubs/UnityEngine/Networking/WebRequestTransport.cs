// Stand-in for the native transport under Unity's UnityWebRequest, written for this project: real HTTP through
// HttpClient on a task, finished responses applied on the game's frame loop by a hidden DontDestroyOnLoad object.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>What a transfer produced; built on any thread, applied to the request on the game's thread.</summary>
    internal sealed class WebResponse
    {
        internal long Code;
        internal UnityWebRequest.Result Result;
        internal string Error;
        internal byte[] Body;
        internal Dictionary<string, string> Headers;
        internal bool FromCache;

        internal static WebResponse Failure(string error) { return new WebResponse { Result = UnityWebRequest.Result.ConnectionError, Error = error }; }
    }

    /// <summary>
    /// Like a hosts file: every http(s) request goes to GAME_SERVER_URL with its own path and query, the host it named
    /// in the Host header. Without GAME_SERVER_URL it fails with "Cannot connect to destination host". file:// is read from disk.
    /// </summary>
    internal static class WebRequestTransport
    {
        /// <summary>
        /// This limit is fixed at 32 for every request. Unity's redirectLimit property also starts
        /// at 32, but each request can change it, and setting it to 0 there stops redirects from
        /// being followed.
        /// </summary>
        private const int RedirectLimit = 32;
        /// <summary>Real time a frame may wait for a response still in flight, so that game time keeps pace with the network.</summary>
        private const int FrameWaitMilliseconds = (int)(Engine.FrameStep * 1000);

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseProxy = false,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.All
        }) { Timeout = Timeout.InfiniteTimeSpan };

        private static readonly ConcurrentQueue<(UnityWebRequest request, WebResponse response)> Finished = new ConcurrentQueue<(UnityWebRequest, WebResponse)>();
        private static readonly SemaphoreSlim Arrived = new SemaphoreSlim(0);
        private static readonly List<UnityWebRequest> InFlight = new List<UnityWebRequest>();
        private static WebRequestPump _pump;

        private sealed class Job
        {
            internal Uri Uri;
            internal string Server;
            internal string Method;
            internal List<KeyValuePair<string, string>> Headers;
            internal byte[] Body;
            internal string BodyType;
        }

        internal static void Start(UnityWebRequest request, List<KeyValuePair<string, string>> headers)
        {
            EnsurePump();
            InFlight.Add(request);
            request.Cancel = new CancellationTokenSource();
            if (request.timeout > 0) request.Cancel.CancelAfter(TimeSpan.FromSeconds(request.timeout));
            CancellationToken token = request.Cancel.Token;

            if (request.downloadHandler is DownloadHandlerAssetBundle bundle && bundle.IsCached)
            {
                Post(request, new WebResponse { Result = UnityWebRequest.Result.Success, FromCache = true });
                return;
            }
            Uri uri;
            if (string.IsNullOrEmpty(request.url) || !Uri.TryCreate(request.url, UriKind.Absolute, out uri))
            {
                Post(request, WebResponse.Failure("Malformed URL"));
                return;
            }
            if (uri.IsFile)
            {
                string path = uri.LocalPath;
                Task.Run(() => File.Exists(path)
                    ? new WebResponse { Code = 200, Result = UnityWebRequest.Result.Success, Body = File.ReadAllBytes(path) }
                    : WebResponse.Failure("Cannot connect to destination host"), token)
                    .ContinueWith(t => Post(request, t.IsCompletedSuccessfully ? t.Result : WebResponse.Failure("Cannot connect to destination host")));
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                Post(request, WebResponse.Failure("Unsupported Protocol"));
                return;
            }
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(server, UriKind.Absolute, out Uri _))
            {
                Post(request, WebResponse.Failure("Cannot connect to destination host"));
                return;
            }
            Job job = new Job
            {
                Uri = uri,
                Server = server.TrimEnd('/'),
                Method = request.method,
                Headers = headers,
                Body = request.uploadHandler?.data,
                BodyType = request.uploadHandler == null ? null : request.uploadHandler.contentType ?? "application/octet-stream"
            };
            Task.Run(() => Transfer(job, request, token)).ContinueWith(t => Post(request, t.Result));
        }

        /// <summary>Takes the request out of the frame loop's care; false when it had already finished.</summary>
        internal static bool Drop(UnityWebRequest request) { return InFlight.Remove(request); }

        private static void Post(UnityWebRequest request, WebResponse response)
        {
            Finished.Enqueue((request, response));
            Arrived.Release();
        }

        private static async Task<WebResponse> Transfer(Job job, UnityWebRequest request, CancellationToken token)
        {
            Uri uri = job.Uri;
            string method = job.Method;
            byte[] body = job.Body;
            bool answered = false;
            try
            {
                for (int hop = 0; ; hop++)
                {
                    using (HttpRequestMessage message = Build(job, uri, method, body))
                    using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        answered = true;
                        int code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && code != 304 && response.Headers.Location != null)
                        {
                            if (hop >= RedirectLimit) return WebResponse.Failure("Redirect limit exceeded");
                            uri = new Uri(uri, response.Headers.Location);
                            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return WebResponse.Failure("Unsupported Protocol");
                            if ((code == 303 && method != "HEAD") || ((code == 301 || code == 302) && method == "POST"))
                            {
                                method = "GET";
                                body = null;
                            }
                            answered = false;
                            continue;
                        }
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                        Interlocked.Exchange(ref request.LiveTotal, response.Content.Headers.ContentLength ?? -1);
                        MemoryStream received = new MemoryStream();
                        using (Stream stream = await response.Content.ReadAsStreamAsync(token))
                        {
                            byte[] chunk = new byte[65536];
                            int n;
                            while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, token)) > 0)
                            {
                                received.Write(chunk, 0, n);
                                Interlocked.Add(ref request.LiveReceived, n);
                            }
                        }
                        bool failed = code >= 400;
                        return new WebResponse
                        {
                            Code = code,
                            Headers = headers,
                            Body = received.ToArray(),
                            Result = failed ? UnityWebRequest.Result.ProtocolError : UnityWebRequest.Result.Success,
                            Error = failed ? "HTTP/1.1 " + code + " " + (string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase) : null
                        };
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return WebResponse.Failure("Request timeout"); // an aborted request was already dropped; this is not applied then
            }
            catch (Exception)
            {
                // Every failure before a response arrives reads "Cannot connect to destination
                // host" here, including a host name that does not resolve. Unity reports that case
                // as "Cannot resolve destination host".
                return WebResponse.Failure(answered ? "Failed to receive data" : "Cannot connect to destination host");
            }
        }

        private static HttpRequestMessage Build(Job job, Uri uri, string method, byte[] body)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), job.Server + uri.PathAndQuery);
            message.Headers.Host = uri.Authority;
            List<KeyValuePair<string, string>> contentHeaders = new List<KeyValuePair<string, string>>();
            foreach (var h in job.Headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) contentHeaders.Add(h);
            if (!message.Headers.Contains("User-Agent")) message.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer (UnityWebRequest/1.0)");
            if (body != null || contentHeaders.Count > 0)
            {
                message.Content = new ByteArrayContent(body ?? new byte[0]);
                if (body != null && job.BodyType != null && !contentHeaders.Any(h => string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)))
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", job.BodyType);
                foreach (var h in contentHeaders) message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        private static void EnsurePump()
        {
            if (_pump != null) return;
            GameObject go = new GameObject("UnityWebRequest") { hideFlags = HideFlags.HideAndDontSave };
            Object.DontDestroyOnLoad(go);
            _pump = go.AddComponent<WebRequestPump>();
        }

        /// <summary>Each frame: waits a little for responses in flight, applies the finished ones, refreshes progress.</summary>
        internal static void Pump()
        {
            // While a request is in flight and nothing has finished, this blocks the game's thread
            // for up to one frame step, which Unity's frame loop never does. Afterwards the extra
            // semaphore counts are drained, so the next frame's wait is not released early by
            // responses that were already handled.
            if (InFlight.Count > 0 && Finished.IsEmpty) Arrived.Wait(FrameWaitMilliseconds);
            while (Arrived.CurrentCount > 0) Arrived.Wait(0);
            while (Finished.TryDequeue(out var done))
            {
                if (!InFlight.Remove(done.request)) continue;
                try
                {
                    done.request.Finish(done.response);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (UnityWebRequest request in InFlight) request.UpdateProgress();
        }

        /// <summary>The player stopped (Engine.Reset): transfers in flight are abandoned without completing.</summary>
        internal static void Stopped(WebRequestPump pump)
        {
            if (pump != _pump) return;
            _pump = null;
            foreach (UnityWebRequest request in InFlight) request.Cancel?.Cancel();
            InFlight.Clear();
            while (Finished.TryDequeue(out _)) { }
        }
    }

    internal sealed class WebRequestPump : MonoBehaviour
    {
        private void Update() { WebRequestTransport.Pump(); }
        private void OnDestroy() { WebRequestTransport.Stopped(this); }
    }
}
