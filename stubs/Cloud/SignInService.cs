// Part of the cloud stand-in: the sign-in service. It accepts the users of users.json, issues
// tokens signed with its own key, renews them until its sessions are expired, and answers
// password recovery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud
{
    public partial class CloudServer
    {
        private static readonly byte[] SigningKey = Encoding.UTF8.GetBytes("cloud stand-in signing key");
        private const int TokenLifetimeSeconds = 3600;

        private List<User> users;
        private long sessionsValidFrom;

        /// <summary>
        /// Hook: the e-mail addresses password recovery was asked for.
        /// </summary>
        public List<string> RecoveryRequests { get; } = new List<string>();

        /// <summary>
        /// Hook: ends every session; refresh tokens issued before now are refused.
        /// </summary>
        public void ExpireSessions()
        {
            sessionsValidFrom = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1;
        }

        private void LoadUsers()
        {
            users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(DataFolder, "users.json")));
        }

        private void HandleSignIn(HttpListenerContext context, string path, string body)
        {
            switch (path)
            {
                case "/oauth/token":
                    // The body is read only as JSON, whereas OAuth 2.0 sends token requests
                    // form-encoded. Any grant_type other than password, even a missing one, is
                    // taken as a refresh grant, where OAuth 2.0 answers an unknown grant type with
                    // the error unsupported_grant_type.
                    var request = JObject.Parse(body);
                    string subject = (string) request["grant_type"] == "password"
                        ? users.FirstOrDefault(u => u.Username == (string) request["username"] && u.Password == (string) request["password"])?.Username
                        : Verify((string) request["refresh_token"], "refresh", sessionsValidFrom);
                    if (subject == null)
                    {
                        Reply(context, 403, "{\"error\":\"invalid_grant\",\"error_description\":\"Wrong email or password.\"}");
                        return;
                    }
                    var tokens = new JObject
                    {
                        ["access_token"] = Issue(subject, "access"),
                        ["id_token"] = Issue(subject, "id"),
                        ["token_type"] = "Bearer",
                        ["expires_in"] = TokenLifetimeSeconds
                    };
                    if ((string) request["grant_type"] == "password")
                    {
                        tokens["refresh_token"] = Issue(subject, "refresh");
                    }
                    Reply(context, 200, tokens.ToString());
                    return;
                case "/userinfo":
                    string bearer = context.Request.Headers["Authorization"]?.Replace("Bearer ", string.Empty);
                    var user = users.FirstOrDefault(u => u.Username == Verify(bearer, "access", 0));
                    if (user == null)
                    {
                        Reply(context, 401, "{\"error\":\"invalid_token\"}");
                        return;
                    }
                    var roles = new JObject();
                    if (user.MobileMaintenance != null)
                    {
                        roles["mobileMaintenance"] = user.MobileMaintenance;
                    }
                    // The reply has no sub claim, which OpenID Connect requires in every UserInfo
                    // response.
                    Reply(context, 200, new JObject { ["email"] = user.Username, ["name"] = user.Name, ["serviceRoles"] = roles }.ToString());
                    return;
                case "/dbconnections/change_password":
                    string email = (string) JObject.Parse(body)["email"];
                    if (users.All(u => u.Username != email))
                    {
                        Reply(context, 400, "{\"error\":\"unknown user\"}");
                        return;
                    }
                    lock (RecoveryRequests)
                    {
                        RecoveryRequests.Add(email);
                    }
                    Reply(context, 200, "\"We've just sent you an email to reset your password.\"");
                    return;
                default:
                    Reply(context, 404, "{\"error\":\"not_found\"}");
                    return;
            }
        }

        /// <summary>
        /// A token is a Base64url JSON payload and its HMAC-SHA256 signature joined by one dot,
        /// with no JOSE header. So the id_token is not the three-part JWT that OpenID Connect
        /// requires of ID tokens.
        /// </summary>
        private static string Issue(string subject, string kind)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string payload = Base64Url(Encoding.UTF8.GetBytes(new JObject
            {
                ["sub"] = subject, ["kind"] = kind, ["iat"] = now, ["exp"] = kind == "refresh" ? long.MaxValue : now + TokenLifetimeSeconds
            }.ToString(Formatting.None)));
            return payload + "." + Sign(payload);
        }

        /// <summary>
        /// The subject of a token of the given kind that this service signed, issued at or after
        /// validFrom and not expired; null otherwise.
        /// </summary>
        private static string Verify(string token, string kind, long validFrom)
        {
            string[] parts = token?.Split('.') ?? new string[0];
            if (parts.Length != 2 || parts[1] != Sign(parts[0]))
            {
                return null;
            }
            var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parts[0].Replace('-', '+').Replace('_', '/').PadRight((parts[0].Length + 3) / 4 * 4, '='))));
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return (string) payload["kind"] == kind && (long) payload["iat"] >= validFrom && (long) payload["exp"] > now ? (string) payload["sub"] : null;
        }

        private static string Sign(string payload)
        {
            using (var hmac = new HMACSHA256(SigningKey))
            {
                return Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private class User
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string Name { get; set; }
            public string MobileMaintenance { get; set; }
        }
    }
}
