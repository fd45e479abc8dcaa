// Stand-in for Firebase Authentication's REST API (identitytoolkit v3 "relyingparty"), written for this project from the
// game's FirebaseRESTRequests: POST https://firebase-auth.example/identitytoolkit/v3/relyingparty/<method>?key=<API key>
// with a JSON body, for signupNewUser (email/password or anonymous), verifyPassword, getAccountInfo,
// getOobConfirmationCode (VERIFY_EMAIL, PASSWORD_RESET) and deleteAccount. Errors are answered as Firebase does:
// 400 {"error":{"code":400,"message":"EMAIL_EXISTS","errors":[...]}}. Accounts, tokens and sent emails are kept in memory;
// an id token is valid for an hour.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
    internal sealed class FirebaseAuthService
    {
        internal const string Host = "firebase-auth.example";
        private const string PathPrefix = "/identitytoolkit/v3/relyingparty/";
        private const int TokenLifetimeSeconds = 3600;
        private static readonly Regex EmailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private sealed class Account
        {
            internal string LocalId;
            internal string Email;
            internal string Password;
            internal bool EmailVerified;
            internal long CreatedAt;
            internal long LastLoginAt;
        }

        private readonly object _lock;
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.Ordinal);
        private readonly Dictionary<string, (string localId, DateTime expires)> _tokens = new Dictionary<string, (string, DateTime)>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _verificationCodes = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<SentEmail> _sentEmails = new List<SentEmail>();

        internal FirebaseAuthService(object stateLock)
        {
            _lock = stateLock;
        }

        /// <summary>
        /// AddAccount, HasAccount, SentEmails, ConfirmEmail and UserOfToken have no counterpart in
        /// Firebase's REST API; they reach the in-memory state directly, with no request and no API
        /// key.
        /// </summary>
        internal string AddAccount(string email, string password, bool emailVerified)
        {
            lock (_lock)
            {
                if (FindByEmail(email) != null) throw new InvalidOperationException("An account already holds " + email);
                Account account = CreateAccount(email, password);
                account.EmailVerified = emailVerified;
                return account.LocalId;
            }
        }

        internal bool HasAccount(string email)
        {
            lock (_lock) return FindByEmail(email) != null;
        }

        internal List<SentEmail> SentEmails
        {
            get { lock (_lock) return new List<SentEmail>(_sentEmails); }
        }

        internal bool ConfirmEmail(string oobCode)
        {
            lock (_lock)
            {
                if (!_verificationCodes.TryGetValue(oobCode, out string localId) || !_accounts.TryGetValue(localId, out Account account)) return false;
                _verificationCodes.Remove(oobCode);
                account.EmailVerified = true;
                return true;
            }
        }

        /// <summary>The account an id token was given to, while the token is valid; null otherwise.</summary>
        internal string UserOfToken(string idToken, out bool expired)
        {
            expired = false;
            lock (_lock)
            {
                if (string.IsNullOrEmpty(idToken) || !_tokens.TryGetValue(idToken, out var token) || !_accounts.ContainsKey(token.localId)) return null;
                if (DateTime.UtcNow >= token.expires)
                {
                    expired = true;
                    return null;
                }
                return token.localId;
            }
        }

        internal ServerResponse Answer(ServerRequest request)
        {
            if (!request.Path.StartsWith(PathPrefix, StringComparison.Ordinal) || request.Segments.Length != 4)
                return ServerResponse.NotFound(request);
            if (request.Method != "POST") return Error(405, "METHOD_NOT_ALLOWED");
            if (!request.Query.ContainsKey("key") || request.Query["key"].Length == 0)
                return Error(403, "The request is missing a valid API key.");

            JsonObject body;
            try
            {
                body = JsonNode.Parse(request.Body.Length == 0 ? "{}" : request.BodyText) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                body = null;
            }
            if (body == null) return Error(400, "INVALID_JSON_PAYLOAD");

            lock (_lock)
            {
                switch (request.Segments[3])
                {
                    case "signupNewUser": return SignUp(body);
                    case "verifyPassword": return SignIn(body);
                    case "getAccountInfo": return GetAccountInfo(body);
                    case "getOobConfirmationCode": return SendOobCode(body);
                    case "deleteAccount": return DeleteAccount(body);
                    default: return ServerResponse.NotFound(request);
                }
            }
        }

        private ServerResponse SignUp(JsonObject body)
        {
            string email = Text(body, "email");
            string password = Text(body, "password");
            Account account;
            if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(password))
            {
                account = CreateAccount(null, null);
            }
            else
            {
                if (string.IsNullOrEmpty(email)) return Error(400, "MISSING_EMAIL");
                if (!EmailFormat.IsMatch(email)) return Error(400, "INVALID_EMAIL");
                if (string.IsNullOrEmpty(password)) return Error(400, "MISSING_PASSWORD");
                if (password.Length < 6) return Error(400, "WEAK_PASSWORD : Password should be at least 6 characters");
                if (FindByEmail(email) != null) return Error(400, "EMAIL_EXISTS");
                account = CreateAccount(email, password);
            }
            account.LastLoginAt = Now();

            JsonObject answer = new JsonObject { ["kind"] = "identitytoolkit#SignupNewUserResponse" };
            AddTokens(answer, account, Bool(body, "returnSecureToken"));
            if (account.Email != null) answer["email"] = account.Email;
            answer["localId"] = account.LocalId;
            return ServerResponse.Json(200, answer.ToJsonString());
        }

        private ServerResponse SignIn(JsonObject body)
        {
            string email = Text(body, "email");
            string password = Text(body, "password");
            if (string.IsNullOrEmpty(email)) return Error(400, "MISSING_EMAIL");
            if (string.IsNullOrEmpty(password)) return Error(400, "MISSING_PASSWORD");
            Account account = FindByEmail(email);
            if (account == null) return Error(400, "EMAIL_NOT_FOUND");
            if (account.Password != password) return Error(400, "INVALID_PASSWORD");
            account.LastLoginAt = Now();

            JsonObject answer = new JsonObject
            {
                ["kind"] = "identitytoolkit#VerifyPasswordResponse",
                ["localId"] = account.LocalId,
                ["email"] = account.Email,
                ["displayName"] = "",
                ["registered"] = true
            };
            AddTokens(answer, account, Bool(body, "returnSecureToken"));
            return ServerResponse.Json(200, answer.ToJsonString());
        }

        private ServerResponse GetAccountInfo(JsonObject body)
        {
            Account account = AccountOfToken(Text(body, "idToken"), out ServerResponse error);
            if (account == null) return error;

            JsonObject user = new JsonObject { ["localId"] = account.LocalId };
            if (account.Email != null)
            {
                user["email"] = account.Email;
                user["emailVerified"] = account.EmailVerified;
                user["passwordUpdatedAt"] = account.CreatedAt;
            }
            user["createdAt"] = account.CreatedAt.ToString();
            user["lastLoginAt"] = account.LastLoginAt.ToString();
            JsonObject answer = new JsonObject
            {
                ["kind"] = "identitytoolkit#GetAccountInfoResponse",
                ["users"] = new JsonArray(user)
            };
            return ServerResponse.Json(200, answer.ToJsonString());
        }

        private ServerResponse SendOobCode(JsonObject body)
        {
            string requestType = Text(body, "requestType");
            Account account;
            if (requestType == "VERIFY_EMAIL")
            {
                account = AccountOfToken(Text(body, "idToken"), out ServerResponse error);
                if (account == null) return error;
                if (account.Email == null) return Error(400, "INVALID_REQ_TYPE : Unsupported request parameters.");
            }
            else if (requestType == "PASSWORD_RESET")
            {
                string email = Text(body, "email");
                if (string.IsNullOrEmpty(email)) return Error(400, "MISSING_EMAIL");
                account = FindByEmail(email);
                if (account == null) return Error(400, "EMAIL_NOT_FOUND");
            }
            else
            {
                return Error(400, "MISSING_REQ_TYPE");
            }

            string oobCode = RandomText(32);
            if (requestType == "VERIFY_EMAIL") _verificationCodes[oobCode] = account.LocalId;
            // Firebase mails the code; here the message is only recorded for SentEmails. Only a
            // VERIFY_EMAIL code is kept for redeeming through ConfirmEmail, so a PASSWORD_RESET
            // code can never be used to change a password.
            _sentEmails.Add(new SentEmail { RequestType = requestType, Email = account.Email, OobCode = oobCode });

            JsonObject answer = new JsonObject
            {
                ["kind"] = "identitytoolkit#GetOobConfirmationCodeResponse",
                ["email"] = account.Email
            };
            return ServerResponse.Json(200, answer.ToJsonString());
        }

        private ServerResponse DeleteAccount(JsonObject body)
        {
            Account account = AccountOfToken(Text(body, "idToken"), out ServerResponse error);
            if (account == null) return error;
            _accounts.Remove(account.LocalId);
            List<string> tokens = new List<string>();
            foreach (var pair in _tokens)
                if (pair.Value.localId == account.LocalId) tokens.Add(pair.Key);
            foreach (string token in tokens) _tokens.Remove(token);
            return ServerResponse.Json(200, new JsonObject { ["kind"] = "identitytoolkit#DeleteAccountResponse" }.ToJsonString());
        }

        private Account AccountOfToken(string idToken, out ServerResponse error)
        {
            error = null;
            if (string.IsNullOrEmpty(idToken))
            {
                error = Error(400, "MISSING_ID_TOKEN");
                return null;
            }
            string localId = UserOfToken(idToken, out bool expired);
            if (localId == null)
            {
                error = Error(400, expired ? "TOKEN_EXPIRED" : "INVALID_ID_TOKEN");
                return null;
            }
            return _accounts[localId];
        }

        private void AddTokens(JsonObject answer, Account account, bool returnSecureToken)
        {
            if (!returnSecureToken) return;
            // Firebase gives signed JWTs as id tokens; here each is an opaque random string that
            // only the _tokens table resolves. The refresh token beside it is kept nowhere, so it
            // can never be exchanged for a new id token.
            string idToken = RandomText(40);
            _tokens[idToken] = (account.LocalId, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
            answer["idToken"] = idToken;
            answer["refreshToken"] = RandomText(40);
            answer["expiresIn"] = TokenLifetimeSeconds.ToString();
        }

        private Account CreateAccount(string email, string password)
        {
            string localId;
            do localId = RandomText(28); while (_accounts.ContainsKey(localId));
            Account account = new Account { LocalId = localId, Email = email, Password = password, CreatedAt = Now() };
            _accounts[localId] = account;
            return account;
        }

        private Account FindByEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            foreach (Account account in _accounts.Values)
                if (string.Equals(account.Email, email, StringComparison.OrdinalIgnoreCase)) return account;
            return null;
        }

        private static ServerResponse Error(int code, string message)
        {
            JsonObject error = new JsonObject
            {
                ["code"] = code,
                ["message"] = message,
                ["errors"] = new JsonArray(new JsonObject { ["message"] = message, ["domain"] = "global", ["reason"] = "invalid" })
            };
            return ServerResponse.Json(code, new JsonObject { ["error"] = error }.ToJsonString());
        }

        private static string Text(JsonObject body, string name)
        {
            JsonNode node = body[name];
            return node is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        private static bool Bool(JsonObject body, string name)
        {
            JsonNode node = body[name];
            return node is JsonValue value && value.TryGetValue(out bool flag) && flag;
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static string RandomText(int length)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return RandomNumberGenerator.GetString(alphabet, length);
        }
    }
}
