/*
 * Encrypts and decrypts strings with TripleDES. The key is the MD5 hash of a passphrase and the
 * result is carried as Base64 text. DecryptString undoes EncryptString only when the same
 * passphrase is given.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Garlerel.Utility
{
    public static class Crypto
    {
        public static string EncryptString(string Message, string Passphrase)
        {
            UTF8Encoding UTF8 = new UTF8Encoding();
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
            byte[] pwdHash = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = pwdHash;
            // ECB uses no IV, so the same message and passphrase always give the same output.
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            byte[] DataToEncrypt = UTF8.GetBytes(Message);
            ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();

            // PKCS7 pads up to whole 8-byte blocks; a 5-byte message becomes 8 bytes and 12 Base64
            // characters, and a 10-byte message becomes 16 bytes and 24 characters.
            byte[] Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            Encryptor.Dispose();
            HashProvider.Clear();
            TDESAlgorithm.Clear();
            return Convert.ToBase64String(Results);
        }

        public static string DecryptString(string Message, string Passphrase)
        {
            UTF8Encoding UTF8 = new UTF8Encoding();
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] pwdHash = HashProvider.ComputeHash(UTF8.GetBytes(Passphrase));

            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = pwdHash;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            // Input must be Base64 text; a wrong passphrase usually fails the padding check with a
            // CryptographicException instead of returning text.
            byte[] DataToDecrypt = Convert.FromBase64String(Message);
            ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();

            byte[] Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            TDESAlgorithm.Clear();
            HashProvider.Clear();
            Decryptor.Dispose();
            return UTF8.GetString(Results);
        }
    }
}
