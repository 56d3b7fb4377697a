/*
 * Checks that a password encrypted with the passphrase "Garlerel", as User stores it, decrypts
 * back to the same text, non-ASCII and "&" included. Under any other passphrase DecryptString
 * throws CryptographicException instead of returning other text.
 */
using System.Security.Cryptography;
using Garlerel.Utility;
using Xunit;

namespace Garlerel.Tests
{
    /// <summary>
    /// The stored password, encrypted with the passphrase that User uses.
    /// </summary>
    public class CryptoTests
    {
        [Fact]
        public void StoredPasswordDecryptsToWhatWasEncrypted()
        {
            string stored = Crypto.EncryptString("s3cret & pässword", "Garlerel");

            Assert.NotEqual("s3cret & pässword", stored);
            Assert.Equal("s3cret & pässword", Crypto.DecryptString(stored, "Garlerel"));
        }

        [Fact]
        public void StoredPasswordDoesNotDecryptUnderAnotherPassphrase()
        {
            string stored = Crypto.EncryptString("s3cret", "Garlerel");

            Assert.Throws<CryptographicException>(() => Crypto.DecryptString(stored, "Another"));
        }
    }
}
