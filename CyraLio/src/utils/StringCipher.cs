using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyraLio.utils
{
    /// <summary>
    /// AES encryption keyed by a pass phrase. The random salt and IV are kept in front of the
    /// cipher text, so the same text and pass phrase give a different result on every call.
    /// </summary>
    public class StringCipher
    {
        private const int KEY_SIZE = 32;
        private const int DERIVATION_ITERATIONS = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = new byte[KEY_SIZE];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);

            using (Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, salt, DERIVATION_ITERATIONS))
            using (Aes aes = Aes.Create())
            {
                aes.Key = password.GetBytes(KEY_SIZE);
                aes.GenerateIV();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.Write(salt, 0, salt.Length);
                    memoryStream.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                        cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        cryptoStream.FlushFinalBlock();
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            }
        }
    }
}
