// Stand-in for the licence service that the game's LicenseComponent checks at bootstrap: the service named by the
// Bootstrap scene's service binding (https://licence.example/v1/licence/check). Written for this project.
// It grants no licence: every check (GET <CheckPath>?product=&version=&device=) is answered
// 403 {"licensed": false, "reason": "..."}; a check naming no product is answered 400, another path 404, another method 405.
// The server stand-in that receives every request (GAME_SERVER_URL) hands it those whose Host header names it.
using System;
using System.Collections.Generic;
using System.Text;

namespace Servers
{
    public static class LicenseServer
    {
        public const string Host = "licence.example";
        public const string CheckPath = "/v1/licence/check";

        /// <summary>The licence service's answer to a request: its status code, and its JSON body as the result.</summary>
        public static string Answer(string method, string pathAndQuery, out int statusCode)
        {
            string path = pathAndQuery ?? "/";
            string query = "";
            int mark = path.IndexOf('?');
            if (mark >= 0)
            {
                query = path.Substring(mark + 1);
                path = path.Substring(0, mark);
            }
            if (path.TrimEnd('/') != CheckPath)
            {
                statusCode = 404;
                return "{\"error\":\"no such licence service path: " + Escape(path) + "\"}";
            }
            if (!string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                statusCode = 405;
                return "{\"error\":\"a licence check is a GET\"}";
            }
            Dictionary<string, string> parameters = ParseQuery(query);
            string product, version, device;
            parameters.TryGetValue("product", out product);
            parameters.TryGetValue("version", out version);
            parameters.TryGetValue("device", out device);
            if (string.IsNullOrEmpty(product))
            {
                statusCode = 400;
                return "{\"licensed\":false,\"reason\":\"no product named\"}";
            }
            statusCode = 403;
            return string.Format(
                "{{\"licensed\":false,\"product\":\"{0}\",\"version\":\"{1}\",\"reason\":\"no licence is held for {0} {1} on device {2}\"}}",
                Escape(product), Escape(version ?? ""), Escape(device ?? ""));
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((equals < 0 ? pair : pair.Substring(0, equals)).Replace('+', ' '));
                string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                parameters[key] = value;
            }
            return parameters;
        }

        private static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
