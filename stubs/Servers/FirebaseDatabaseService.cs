// Stand-in for the Firebase Realtime Database REST API, written for this project from the game's FirebaseRESTRequests:
// https://save-data.example/<path>.json?auth=<id token> with GET (the JSON at the path, "null" when nothing),
// PUT (replaces it), PATCH (writes the children given, a key may be a path below: "/backup/12"), POST (adds a child
// under a new push key; with x-http-method-override, as that method) and DELETE. The id token must be one that
// FirebaseAuthService gave and that is still valid, else 401 {"error":"Permission denied"}. As Firebase does, nulls
// and empty objects are not kept, arrays are kept as objects keyed "0", "1"..., and an object whose keys are all
// integers is given back as an array when more than half of the indexes up to its largest key are present.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
    internal sealed class FirebaseDatabaseService
    {
        internal const string Host = "save-data.example";
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        private static readonly Regex ArrayIndex = new Regex(@"^(0|[1-9][0-9]{0,8})$");

        private readonly object _lock;
        private readonly FirebaseAuthService _auth;
        private JsonObject _root = new JsonObject();

        internal FirebaseDatabaseService(object stateLock, FirebaseAuthService auth)
        {
            _lock = stateLock;
            _auth = auth;
        }

        /// <summary>
        /// Read and Write reach the tree directly with no token check; they have no counterpart in
        /// Firebase's REST API.
        /// </summary>
        internal string Read(string path)
        {
            lock (_lock) return Render(Find(Segments(path)));
        }

        internal void Write(string path, string json)
        {
            JsonNode value = JsonNode.Parse(json);
            lock (_lock) Set(Segments(path), value);
        }

        internal ServerResponse Answer(ServerRequest request)
        {
            string[] segments = request.Segments;
            if (segments.Length == 0 || !segments[segments.Length - 1].EndsWith(".json", StringComparison.Ordinal))
                return ServerResponse.Json(404, "{\"error\":\"The path must end with .json\"}");
            List<string> path = new List<string>(segments);
            string last = path[path.Count - 1];
            last = last.Substring(0, last.Length - ".json".Length);
            path.RemoveAt(path.Count - 1);
            if (last.Length > 0) path.Add(last);

            string method = request.Method;
            string overridden;
            if (method == "POST" && (request.Query.TryGetValue("x-http-method-override", out overridden) ||
                                     request.Headers.TryGetValue("X-HTTP-Method-Override", out overridden)))
                method = overridden.ToUpperInvariant();

            request.Query.TryGetValue("auth", out string idToken);
            // Any token that UserOfToken accepts can read and write every path; the security rules
            // that decide access in Firebase are not modelled.
            if (_auth.UserOfToken(idToken, out bool expired) == null)
                return ServerResponse.Json(401, expired ? "{\"error\":\"Auth token is expired\"}" : "{\"error\":\"Permission denied\"}");

            JsonNode body = null;
            if (method == "PUT" || method == "PATCH" || method == "POST")
            {
                try
                {
                    body = JsonNode.Parse(request.BodyText);
                }
                catch (JsonException)
                {
                    return ServerResponse.Json(400, "{\"error\":\"Invalid data; couldn't parse JSON object, array, or value.\"}");
                }
            }

            lock (_lock)
            {
                switch (method)
                {
                    case "GET":
                        // Query options Firebase accepts, such as shallow, orderBy or
                        // print=silent, are ignored, so the whole subtree at the path is returned.
                        return ServerResponse.Json(200, Render(Find(path)));

                    case "PUT":
                        Set(path, body);
                        // Firebase answers a PUT with the data sent; this stub answers with what
                        // was kept, so dropped nulls, dropped empty objects and arrays re-rendered
                        // from their index keys can differ from the body.
                        return ServerResponse.Json(200, Render(Find(path)));

                    case "PATCH":
                        JsonObject children = body as JsonObject;
                        if (children == null)
                            return ServerResponse.Json(400, "{\"error\":\"Invalid data; couldn't parse JSON object. Are you sending a JSON object with valid key names?\"}");
                        foreach (KeyValuePair<string, JsonNode> child in children)
                        {
                            List<string> childPath = new List<string>(path);
                            childPath.AddRange(Segments(child.Key));
                            Set(childPath, child.Value);
                        }
                        return ServerResponse.Json(200, body.ToJsonString());

                    case "POST":
                        string name = PushKey();
                        List<string> pushPath = new List<string>(path) { name };
                        Set(pushPath, body);
                        return ServerResponse.Json(200, new JsonObject { ["name"] = name }.ToJsonString());

                    case "DELETE":
                        Set(path, null);
                        return ServerResponse.Json(200, "null");

                    default:
                        return ServerResponse.Json(405, "{\"error\":\"Method not allowed\"}");
                }
            }
        }

        private static List<string> Segments(string path)
        {
            return new List<string>((path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries));
        }

        private JsonNode Find(List<string> path)
        {
            JsonNode node = _root;
            foreach (string key in path)
            {
                JsonObject parent = node as JsonObject;
                if (parent == null || !parent.TryGetPropertyValue(key, out node)) return null;
            }
            return node;
        }

        // Sets (or, with nothing to keep, removes) the value at a path, then drops the objects left empty above it
        private void Set(List<string> path, JsonNode value)
        {
            // No key is checked for the characters Firebase refuses in keys ('.', '$', '#', '[',
            // ']'); every key is stored as given.
            value = Stored(value);
            if (path.Count == 0)
            {
                // Firebase can hold a bare value such as a number at the root; here anything but
                // an object written to the root leaves it empty.
                _root = value as JsonObject ?? new JsonObject();
                return;
            }

            JsonObject parent = _root;
            List<JsonObject> chain = new List<JsonObject> { parent };
            for (int i = 0; i < path.Count - 1; i++)
            {
                JsonObject child = parent.TryGetPropertyValue(path[i], out JsonNode existing) ? existing as JsonObject : null;
                if (child == null)
                {
                    if (value == null) return; // nothing there to remove
                    child = new JsonObject();
                    parent[path[i]] = child;
                }
                parent = child;
                chain.Add(parent);
            }

            string key = path[path.Count - 1];
            if (value != null)
            {
                parent[key] = value;
                return;
            }
            parent.Remove(key);
            for (int i = chain.Count - 1; i > 0 && chain[i].Count == 0; i--)
                chain[i - 1].Remove(path[i - 1]);
        }

        // What Firebase keeps of a value: no nulls, no empty objects, arrays as objects keyed by index
        private static JsonNode Stored(JsonNode value)
        {
            if (value == null) return null;
            if (value is JsonArray array)
            {
                JsonObject indexed = new JsonObject();
                for (int i = 0; i < array.Count; i++)
                {
                    JsonNode item = Stored(array[i]);
                    if (item != null) indexed[i.ToString(CultureInfo.InvariantCulture)] = item;
                }
                return indexed.Count == 0 ? null : indexed;
            }
            if (value is JsonObject obj)
            {
                JsonObject kept = new JsonObject();
                foreach (KeyValuePair<string, JsonNode> child in obj)
                {
                    JsonNode item = Stored(child.Value);
                    if (item != null) kept[child.Key] = item;
                }
                return kept.Count == 0 ? null : kept;
            }
            return value.DeepClone();
        }

        private static string Render(JsonNode node)
        {
            return node == null ? "null" : Rendered(node).ToJsonString();
        }

        private static JsonNode Rendered(JsonNode node)
        {
            JsonObject obj = node as JsonObject;
            if (obj == null) return node.DeepClone();

            int max = -1;
            bool allIndexes = obj.Count > 0;
            foreach (KeyValuePair<string, JsonNode> child in obj)
            {
                if (!ArrayIndex.IsMatch(child.Key))
                {
                    allIndexes = false;
                    break;
                }
                max = Math.Max(max, int.Parse(child.Key, CultureInfo.InvariantCulture));
            }
            if (allIndexes && obj.Count * 2 > max + 1)
            {
                JsonNode[] items = new JsonNode[max + 1];
                foreach (KeyValuePair<string, JsonNode> child in obj)
                    items[int.Parse(child.Key, CultureInfo.InvariantCulture)] = Rendered(child.Value);
                return new JsonArray(items);
            }

            JsonObject rendered = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> child in obj) rendered[child.Key] = Rendered(child.Value);
            return rendered;
        }

        private static long _lastPushTime;
        private static readonly int[] _lastRandom = new int[12];

        // Firebase push keys: 8 characters of the time, then 12 random ones (counted up within the same millisecond)
        private static string PushKey()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            bool sameTime = now == _lastPushTime;
            _lastPushTime = now;
            char[] key = new char[20];
            for (int i = 7; i >= 0; i--)
            {
                key[i] = PushChars[(int)(now % 64)];
                now /= 64;
            }
            if (!sameTime)
            {
                for (int i = 0; i < 12; i++) _lastRandom[i] = RandomNumberGenerator.GetInt32(64);
            }
            else
            {
                int i = 11;
                for (; i >= 0 && _lastRandom[i] == 63; i--) _lastRandom[i] = 0;
                if (i >= 0) _lastRandom[i]++;
            }
            for (int i = 0; i < 12; i++) key[8 + i] = PushChars[_lastRandom[i]];
            return new string(key);
        }
    }
}
