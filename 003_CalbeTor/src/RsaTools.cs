using System.Security.Cryptography;

namespace CalbeTor
{
    public static class RsaTools
    {
        /// <summary>
        ///     Creates a RSA keypair of 4096 bits via CryptoServiceProvider.
        /// </summary>
        /// <returns>RSA KeyPair</returns>
        public static KeyPair CreateKeyPair(int keySize = 4096)
        {
            KeyPair ret = new KeyPair();

            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
                {
                    ret.Public = rsa.ExportCspBlob(false);
                    ret.Private = rsa.ExportCspBlob(true);
                    rsa.PersistKeyInCsp = false;
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        ///     Encrypt data via a RSA public key.
        /// </summary>
        /// <param name="toEncrypt">Data to Encrypt</param>
        /// <param name="publicKey">Public Key to Encrypt with.</param>
        /// <returns>'null' on failure</returns>
        public static byte[] Encrypt(byte[] toEncrypt, byte[] publicKey)
        {
            if (toEncrypt == null)
                return null;

            byte[] ret = null;

            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(publicKey);

                    ret = rsa.Encrypt(toEncrypt, true);

                    rsa.PersistKeyInCsp = false;
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        ///     Decrypt data via a RSA private key.
        /// </summary>
        /// <param name="toDecrypt">Data to decrypt</param>
        /// <param name="privateKey">Key to decrypt with.</param>
        /// <returns>'null' on failure</returns>
        public static byte[] Decrypt(byte[] toDecrypt, byte[] privateKey)
        {
            if (toDecrypt == null)
                return null;

            byte[] ret = null;

            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(privateKey);

                    ret = rsa.Decrypt(toDecrypt, true);

                    rsa.PersistKeyInCsp = false;
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        public class KeyPair
        {
            public byte[] Public = null;
            public byte[] Private = null;
        }
    }
}
