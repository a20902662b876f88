/*
 * Computes SHA-2 digests of a byte array and compares two byte arrays for equality. GetHash picks
 * one of three private helpers from the Algorithm value, and each helper creates, uses and
 * disposes its own hasher, so calls share no state. Every path reports null input or a hashing
 * exception as a null result rather than throwing.
 */
using System;
using System.Security.Cryptography;

namespace CalbeTor
{
    public static class ShaTools
    {
        public enum Algorithm
        {
            Sha256,
            Sha384,
            Sha512
        }

        /// <summary>
        ///     Get SHA hash
        /// </summary>
        /// <param name="toHash">Byte[] to Get hash of</param>
        /// <param name="algorithm">SHA Algorithm (Default = Sha256)</param>
        /// <returns>'null' on failure</returns>
        public static byte[] GetHash(byte[] toHash, Algorithm algorithm = Algorithm.Sha256)
        {
            if (toHash == null)
                return null;

            // Each case returns the digest from its helper: 32 bytes for Sha256, 48 for Sha384 and
            // 64 for Sha512.
            switch (algorithm)
            {
                case Algorithm.Sha256:
                    return GetHashSha256(toHash);
                case Algorithm.Sha384:
                    return GetHashSha384(toHash);
                case Algorithm.Sha512:
                    return GetHashSha512(toHash);
            }

            // Reached only when the value is not one of the three named members, for example
            // (Algorithm)3, so unknown algorithms yield null.
            return null;
        }

        /// <summary>
        ///     Checks that 2 byte arrays match.
        /// </summary>
        /// <param name="hashA">Hash of data</param>
        /// <param name="hashB">Hash of data to compare to.</param>
        /// <returns>True if matching, otherwise false</returns>
        public static bool HashsAreEqual(byte[] hashA, byte[] hashB)
        {
            if (hashA == null)
                return false;
            if (hashB == null)
                return false;

            // Arrays of different lengths, such as a 32-byte SHA-256 digest and a 64-byte SHA-512
            // digest, are never equal, and this check also keeps the loop below within hashB's
            // bounds.
            if (hashA.Length != hashB.Length)
                return false;

            // Returns false at the first differing index; two empty arrays reach true without
            // entering the loop.
            for (int n = 0; n < hashA.Length; n++)
                if (hashA[n] != hashB[n])
                    return false;

            return true;
        }

        private static byte[] GetHashSha256(byte[] toHash)
        {
            if (toHash == null)
                return null;

            byte[] ret = null;
            try
            {
                // The using block disposes the hasher even when ComputeHash throws.
                using (SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider())
                {
                    ret = sha.ComputeHash(toHash);
                }
            }
            catch
            {
                // Any hashing exception becomes null, matching GetHash's failure contract.
                return null;
            }

            return ret;
        }

        private static byte[] GetHashSha384(byte[] toHash)
        {
            if (toHash == null)
                return null;

            byte[] ret = null;
            try
            {
                using (SHA384CryptoServiceProvider sha = new SHA384CryptoServiceProvider())
                {
                    ret = sha.ComputeHash(toHash);
                }
            }
            catch
            {
                return null;
            }

            return ret;
        }

        private static byte[] GetHashSha512(byte[] toHash)
        {
            if (toHash == null)
                return null;

            byte[] ret = null;
            try
            {
                using (SHA512CryptoServiceProvider sha = new SHA512CryptoServiceProvider())
                {
                    ret = sha.ComputeHash(toHash);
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
