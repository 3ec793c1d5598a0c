/*
 * String helpers for encryption and decryption, MD5 hashing with hash checks, and Base64
 * conversion. SetUpEncryption hands the implementation an ISettingsStorage.
 */
using Synovia.Core.Storage;

namespace Synovia.Core.Login
{
    public interface ICryptographyUtility
    {
        void SetUpEncryption(ISettingsStorage settingsStorage);
        string GetMd5Hash(string input);
        string Encrypt(string input);
        string Decrypt(string input);
        bool VerifyHash(string input, string hash);
        string Base64Encode(string plainText);
        string Base64Decode(string base64EncodedData);
    }
}
