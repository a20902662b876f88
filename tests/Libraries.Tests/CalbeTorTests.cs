/*
 * Checks the hybrid scheme's round trip: a message is encrypted with AES and the RSA public key,
 * and only the matching private key recovers it. Any other key yields null rather than an
 * exception. The tests also pin down the fixed-size layout that packs an AES key and IV into one
 * array, and check SHA digests against known outputs.
 */
using System.Linq;
using System.Text;
using CalbeTor;
using Xunit;

namespace Libraries.Tests
{
    public class CalbeTorTests
    {
        /// <summary>
        /// The class shares one 1024-bit pair through a static field, so key generation runs once,
        /// not once per test.
        /// </summary>
        static readonly RsaTools.KeyPair Pair = RsaTools.CreateKeyPair(1024);

        [Fact]
        public void HybridEncryptionRoundTrip()
        {
            byte[] letter = Encoding.UTF8.GetBytes("Sehr geehrte Damen und Herren, anbei der Brief.");
            CryptographyTools.Encrypted encrypted = CryptographyTools.EncryptAes(letter, Pair.Public);

            Assert.NotNull(encrypted.Key);
            // Checks that the ciphertext is not just the plaintext copied through.
            Assert.NotEqual(letter, encrypted.Data);
            Assert.Equal(letter, CryptographyTools.DecryptAes(encrypted, Pair.Private));
        }

        [Fact]
        public void DecryptingWithAnotherKeyGivesNull()
        {
            CryptographyTools.Encrypted encrypted = CryptographyTools.EncryptAes(new byte[] { 1, 2, 3 }, Pair.Public);

            Assert.Null(CryptographyTools.DecryptAes(encrypted, RsaTools.CreateKeyPair(1024).Private));
            // A public key cannot decrypt either; this also returns null.
            Assert.Null(CryptographyTools.DecryptAes(encrypted, Pair.Public));
        }

        [Theory]
        [InlineData(32)]
        [InlineData(16)]
        public void CombinedAesKeyAndIvRoundTrip(int keyLength)
        {
            // Key bytes count up from 100, so they stay distinct from the random IV in the asserts
            // below.
            byte[] key = Enumerable.Range(100, keyLength).Select(i => (byte)i).ToArray();
            byte[] iv = AesTools.GetRandomAesIv();

            byte[] combined = CryptographyTools.CombineAes(key, iv);

            // The array is 50 bytes for both 16- and 32-byte keys; its first two bytes carry the
            // key length and the IV length of 16.
            Assert.Equal(50, combined.Length);
            Assert.Equal(keyLength, combined[0]);
            Assert.Equal(16, combined[1]);
            Assert.Equal(key[1], combined[3]);
            Assert.Equal(iv[1], combined[7]);
            Assert.Equal(key, CryptographyTools.GetAesKeyFromCombined(combined));
            Assert.Equal(iv, CryptographyTools.GetAesIvFromCombined(combined));
            // A 33-byte key and a 49-byte combined array are both rejected with null.
            Assert.Null(CryptographyTools.CombineAes(new byte[33], iv));
            Assert.Null(CryptographyTools.GetAesKeyFromCombined(new byte[49]));
        }

        /// <summary>
        /// These are the expected digests of the ASCII string "abc".
        /// </summary>
        [Theory]
        [InlineData(ShaTools.Algorithm.Sha256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
        [InlineData(ShaTools.Algorithm.Sha384, "cb00753f45a35e8bb5a03d699ac65007272c32ab0eded1631a8b605a43ff5bed8086072ba1e7cc2358baeca134c825a7")]
        [InlineData(ShaTools.Algorithm.Sha512, "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f")]
        public void HashOfKnownInput(ShaTools.Algorithm algorithm, string expected)
        {
            byte[] hash = ShaTools.GetHash(Encoding.ASCII.GetBytes("abc"), algorithm);

            // The digest is compared as lowercase hex, two digits per byte.
            Assert.Equal(expected, string.Concat(hash.Select(b => b.ToString("x2"))));
            Assert.True(ShaTools.HashsAreEqual(hash, ShaTools.GetHash(Encoding.ASCII.GetBytes("abc"), algorithm)));
            // Casting 7 to the enum gives an Algorithm value the method does not handle, so
            // GetHash returns null.
            Assert.Null(ShaTools.GetHash(new byte[1], (ShaTools.Algorithm)7));
        }
    }
}
