/*
 * Builds the reply to a challenge. It takes the lowercase hex MD5 of the profile, the shared
 * secret and the challenge's random field, and sends it as the profile, a comma and a space, then
 * the hash.
 */
using System.Text;
using System;
using System.Security.Cryptography;

namespace Synovia.Core.Authentication
{
    public class AuthenticationResponse
    {
        private const string DefaultProfile = "MobileMaintenance";
        private const string SharedSecret = "SHARED_SECRET_PLACEHOLDER";

        public string Data { get; private set; }

        public static AuthenticationResponse CreateResponse(AuthenticationChallenge challenge)
        {
            return CreateResponse(challenge, DefaultProfile);
        }

        public static AuthenticationResponse CreateResponse(AuthenticationChallenge challenge, string profile)
        {
            // The three parts are joined with no separator in this order and then UTF-8 encoded,
            // so changing the order or the encoding changes the hash.
            string md5Hash = GetMd5Hash(profile + SharedSecret + challenge.Random);

            return new AuthenticationResponse(profile, md5Hash);
        }

        public AuthenticationResponse(string profile, string hash)
        {
            Data = profile + ", " + hash;
        }

        private static string GetMd5Hash(string input)
        {

            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);
                var sb = new StringBuilder();

                foreach (byte h in hash)
                {
                    // Each of the 16 hash bytes becomes two lowercase hex digits, so the result is
                    // 32 characters long; a byte of 10 becomes 0a.
                    sb.Append(h.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
