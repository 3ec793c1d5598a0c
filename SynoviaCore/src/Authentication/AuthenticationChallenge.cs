/*
 * Parses a comma-separated challenge string into four trimmed fields, after every double quote has
 * been turned into a space. Fewer than four fields throw ArgumentException, and extra fields are
 * ignored.
 */
using System;
using System.Collections.Generic;

namespace Synovia.Core.Authentication
{
    public class AuthenticationChallenge
    {
        public string Data { get; private set; }
        public string Platform { get; private set; }
        public string PlatformVersion { get; private set; }
        public string System { get; private set; }
        public string Random { get; private set; }

        public AuthenticationChallenge(string data)
        {
            // Remove possible double quotation marks
            data = data.Replace('"', ' ');

            Data = data;
            // For example, a, b ,c,d gives Platform a, PlatformVersion b, System c and Random d.
            // Data keeps the text untrimmed.
            string[] parts = data.Split(',');
            Platform = GetPart(parts, 0);
            PlatformVersion = GetPart(parts, 1);
            System = GetPart(parts, 2);
            Random = GetPart(parts, 3);
        }

        private static string GetPart(IReadOnlyList<string> parts, int index)
        {
            if (index < 0 || index >= parts.Count)
            {
                throw new ArgumentException("Invalid authentication challenge string.");
            }
            return parts[index].Trim();
        }
    }
}
