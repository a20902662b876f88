/*
 * Hashes text with SHA-256 and returns the 32-byte digest as a 44-character Base64 string, or an
 * empty string for null or empty input.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Client.Helpers
{
    static public class CryptographyHelpers
    {
        static public string CreateHash(string textToHash)
        {
            if (string.IsNullOrEmpty(textToHash))
            {
                return string.Empty;
            }

            SHA256Managed Sha256Hash = new SHA256Managed();
            // Hashes UTF-16 bytes, so the result differs from a hash over UTF-8.
            byte[] clearData = System.Text.Encoding.Unicode.GetBytes(textToHash);
            return System.Convert.ToBase64String(Sha256Hash.ComputeHash(clearData));
        }

    }

}
