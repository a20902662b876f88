using System;
using System.Text;
using System.Security.Cryptography;

namespace Client.Helpers
{
    static public class CryptographyHelpers
    {
        static public string CreateHash(string textToEncrypt)
        {
            string hashedData = string.Empty;

            if (string.IsNullOrEmpty(textToEncrypt))
            {
                return hashedData;
            }

            SHA256Managed Sha256Hash = new SHA256Managed();
            byte[] clearData = System.Text.Encoding.Unicode.GetBytes(textToEncrypt);
            return System.Convert.ToBase64String(Sha256Hash.ComputeHash(clearData));
        }

    }

}
