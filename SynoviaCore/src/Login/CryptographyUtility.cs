/*
 * Provides lower-case MD5 hex hashes, base64 helpers for UTF-8 text, and AES encryption of
 * strings. SetUpEncryption loads the app Guid from the settings, or creates and stores one, and
 * hashes it with SHA-256 into the key. Encrypt and Decrypt throw until that has run.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Synovia.Core.Storage;

namespace Synovia.Core.Login
{
    /// <summary>
    /// Hashes and base64, and AES encryption with a key derived from this app's Guid
    /// (SettingsKey.ApplicationGuid), so what is encrypted stays readable on this phone only.
    /// </summary>
    public class CryptographyUtility : ICryptographyUtility
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key. The field is null until
        /// SetUpEncryption.
        /// </summary>
        private byte[] key;

        public void SetUpEncryption(ISettingsStorage settingsStorage)
        {
            string guid = settingsStorage.GetValue(SettingsKey.ApplicationGuid, null);
            // Only the first run creates the Guid. Later runs read it back and derive the same
            // key, so stored cipher text stays readable across runs.
            if (guid == null)
            {
                guid = Guid.NewGuid().ToString();
                settingsStorage.SetValue(SettingsKey.ApplicationGuid, guid);
            }
            using (var sha = SHA256.Create())
            {
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(guid));
            }
        }

        public string GetMd5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                // Hex with the dashes removed and in lower case gives 32 characters for any input.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public bool VerifyHash(string input, string hash)
        {
            // Ignoring case lets a stored upper-case hash match too.
            return string.Equals(GetMd5Hash(input), hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Base64 of the random IV followed by the AES-CBC cipher text.
        /// </summary>
        public string Encrypt(string input)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key ?? throw new InvalidOperationException("SetUpEncryption was not called");
                // A fresh IV on each call makes equal inputs encrypt differently. For example, a
                // 3-byte input pads to one 16-byte block, so 16 IV bytes plus 16 cipher bytes
                // encode to 44 base64 characters.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(input);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new MemoryStream();
                    result.Write(aes.IV, 0, aes.IV.Length);
                    result.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(result.ToArray());
                }
            }
        }

        public string Decrypt(string input)
        {
            byte[] data = Convert.FromBase64String(input);
            using (var aes = Aes.Create())
            {
                aes.Key = key ?? throw new InvalidOperationException("SetUpEncryption was not called");
                // With a 128-bit block, the first 16 bytes are read as the IV, matching Encrypt's
                // layout. The rest is the cipher text; a wrong key or damaged data can throw
                // CryptographicException.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        public string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public string Base64Decode(string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }
    }
}
