using System.IO;
using System.Security.Cryptography;

namespace CalbeTor
{
    public static class AesTools
    {
        /// <summary>
        ///     Returns a random 256 bit AES key. (Same as 'GetRandomAes256Key()')
        /// </summary>
        /// <returns>Random Aes256 key as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] GetRandomAesKey()
        {
            return CryptographyTools.GetRandomBytes(32);
        }

        /// <summary>
        ///     Returns a random 256 bit AES key.
        /// </summary>
        /// <returns>Random Aes256 key as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] GetRandomAes256Key()
        {
            return CryptographyTools.GetRandomBytes(32);
        }

        /// <summary>
        ///     Returns a random 192 bit AES key.
        /// </summary>
        /// <returns>Random Aes192 key as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] GetRandomAes192Key()
        {
            return CryptographyTools.GetRandomBytes(24);
        }

        /// <summary>
        ///     Returns a random 128 bit AES key.
        /// </summary>
        /// <returns>Random Aes128 key as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] GetRandomAes128Key()
        {
            return CryptographyTools.GetRandomBytes(16);
        }

        /// <summary>
        ///     Returns a random 128 bit AES Initial Vectory (IV).
        /// </summary>
        /// <returns>Random Aes128 Initial Vector (IV) as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] GetRandomAesIv()
        {
            return CryptographyTools.GetRandomBytes(16);
        }

        /// <summary>
        ///     Encrypts a byte[] of data using AES.
        /// </summary>
        /// <param name="toEncrypt">Data to encrypt as a byte[]</param>
        /// <param name="aesKey">Encryption key as a byte[] (128,192, or 256 bits / 16,24, or 32 bytes)</param>
        /// <param name="aesIv">Initial Vector (IV) as byte[] (128 bits / 16 bytes)</param>
        /// <returns>Encrypted data bytes as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] Encrypt(byte[] toEncrypt, byte[] aesKey, byte[] aesIv)
        {
            if (toEncrypt == null)
                return null;

            byte[] ret = null;

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = aesIv;

                    using (MemoryStream encrypted = new MemoryStream())
                    {
                        using (
                            CryptoStream stream = new CryptoStream(encrypted, aes.CreateEncryptor(),
                                CryptoStreamMode.Write))
                        {
                            stream.Write(toEncrypt, 0, toEncrypt.Length);
                            stream.FlushFinalBlock();
                            ret = encrypted.ToArray();
                            stream.Close();
                        }

                        encrypted.Close();
                    }
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        ///     Decrypts a byte[] of data using AES.
        /// </summary>
        /// <param name="toDecrypt">Data to decrypt as a byte[]</param>
        /// <param name="aesKey">Decryption key as a byte[] (128,192, or 256 bits / 16,24, or 32 bytes)</param>
        /// <param name="aesIv">Initial Vector (IV) as byte[] (128 bits / 16 bytes)</param>
        /// <returns>Decrypted data bytes as a byte[]. Returns 'null' on failure.</returns>
        public static byte[] Decrypt(byte[] toDecrypt, byte[] aesKey, byte[] aesIv)
        {
            if (toDecrypt == null)
                return null;

            byte[] ret = null;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = aesIv;

                    using (MemoryStream decrypted = new MemoryStream())
                    {
                        using (
                            CryptoStream stream = new CryptoStream(decrypted, aes.CreateDecryptor(),
                                CryptoStreamMode.Write))
                        {
                            stream.Write(toDecrypt, 0, toDecrypt.Length);
                            stream.FlushFinalBlock();
                            ret = decrypted.ToArray();
                            stream.Close();
                        }

                        decrypted.Close();
                    }
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }
    }
}
