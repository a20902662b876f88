using System.Security.Cryptography;

namespace CalbeTor
{
    public static class CryptographyTools
    {
        /// <summary>
        ///     Get a cryopgraphically secure pseudo-random string of bytes
        /// </summary>
        /// <param name="size">Number of bytes to generate</param>
        /// <returns>Returns byte[] of size 'size'. If unable to gen, returns 'null'</returns>
        public static byte[] GetRandomBytes(int size)
        {
            if (size < 1)
                return null;

            byte[] ret = new byte[size];
            try
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(ret);
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        #region AES

        /// <summary>
        ///     Encrypt data via AES (256 bits)
        /// </summary>
        public static Encrypted EncryptAes(byte[] toEncrypt, byte[] rsaKey)
        {
            if (toEncrypt == null)
                return null;

            if (rsaKey == null)
                return null;

            Encrypted ret = new Encrypted();
            try
            {
                byte[] aesKey = AesTools.GetRandomAesKey();
                byte[] aesIv = AesTools.GetRandomAesIv();

                //Combine the AES key and IV before RSA encrypting
                byte[] aesCombined = CombineAes(aesKey, aesIv);
                if (aesCombined == null)
                    return null;

                ret.Key = RsaTools.Encrypt(aesCombined, rsaKey);

                //Encrypt the input data using the AES key and IV
                ret.Data = AesTools.Encrypt(toEncrypt, aesKey, aesIv);
            }
            catch
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        ///     Decrypt data via AES (256 bits)
        /// </summary>
        public static byte[] DecryptAes(Encrypted toDecrypt, byte[] rsaKey)
        {
            if (toDecrypt == null)
                return null;

            if (rsaKey == null)
                return null;

            byte[] ret = null;
            try
            {
                //Decrypt the aes key and iv
                byte[] aesCombined = RsaTools.Decrypt(toDecrypt.Key, rsaKey);
                if (aesCombined == null)
                    return null;

                //Split up the AES components
                byte[] aesKey = GetAesKeyFromCombined(aesCombined);
                if (aesKey == null)
                    return null;

                byte[] aesIv = GetAesIvFromCombined(aesCombined);
                if (aesIv == null)
                    return null;

                //Decrypt the payload with the AES key / IV
                ret = AesTools.Decrypt(toDecrypt.Data, aesKey, aesIv);
            }
            catch
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        ///     Combine Aes keys and IV to a single byte[] with random padding.
        ///     50 bytes total.
        /// </summary>
        /// <param name="aesKey">Aes Key byte[]</param>
        /// <param name="aesIv">Aes IV byte[]</param>
        /// <returns>Combine Aes byte[]; 'null' on failure</returns>
        public static byte[] CombineAes(byte[] aesKey, byte[] aesIv)
        {
            if (aesKey == null)
                return null;

            if (aesIv == null)
                return null;

            if (aesKey.Length > 32 || aesIv.Length > 16)
                return null;

            //Fill array with random data
            byte[] ret = GetRandomBytes(50);

            if (ret == null)
                return null;

            //Store the key size (256bit = 32, 128 = 16)
            ret[0] = (byte) aesKey.Length;

            //Alternate-store Key elements (maintain sequence)
            for (int n = 0; n < aesKey.Length; n++)
            {
                if (n % 2 == 0)
                {
                    ret[2 + 3 * (n / 2)] = aesKey[n];
                }
                else
                {
                    ret[2 + 3 * (n / 2) + 1] = aesKey[n];
                }
            }

            //Store the IV size (always 128)
            ret[1] = (byte) aesIv.Length;

            //Store IV elements every 3rd byte
            for (int n = 0; n < aesIv.Length; n++)
            {
                ret[4 + 3 * n] = aesIv[n];
            }

            return ret;
        }

        /// <summary>
        ///     Extract the Aes Key from a combined Aes byte[]
        /// </summary>
        /// <param name="aesCombined">Combined Aes byte[]; See 'CombineAes()'</param>
        /// <returns>Aes Key byte[]; 'null' on failure</returns>
        public static byte[] GetAesKeyFromCombined(byte[] aesCombined)
        {
            if (aesCombined == null)
                return null;

            if (aesCombined.Length != 50)
                return null;

            byte[] ret = new byte[aesCombined[0]];
            for (int n = 0; n < aesCombined[0]; n++)
            {
                //Even and odd elements stored (interleaved)
                if (n % 2 == 0)
                {
                    ret[n] = aesCombined[2 + 3 * (n / 2)];
                }
                else
                {
                    ret[n] = aesCombined[2 + 3 * (n / 2) + 1];
                }
            }

            return ret;
        }

        /// <summary>
        ///     Extract the Aes IV from a combined Aes byte[]
        /// </summary>
        /// <param name="aesCombined">Combined Aes byte[]; See 'CombineAes()'</param>
        /// <returns>Aes IV byte[]; 'null' on failure</returns>
        public static byte[] GetAesIvFromCombined(byte[] aesCombined)
        {
            if (aesCombined == null)
                return null;

            if (aesCombined.Length != 50)
                return null;

            byte[] ret = new byte[aesCombined[1]];
            for (int n = 0; n < aesCombined[1]; n++)
            {
                //Every 3rd element stored
                ret[n] = aesCombined[4 + 3 * n];
            }

            return ret;
        }

        public class Encrypted
        {
            public byte[] Key = null;
            public byte[] Data = null;
        }

        #endregion AES
    }
}
