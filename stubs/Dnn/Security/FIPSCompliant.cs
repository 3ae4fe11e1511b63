// Stand-in for DNN's DotNetNuke.Security.FIPSCompliant: AES with a key derived from a passphrase and salt (PBKDF2).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DotNetNuke.Security
{
    public class FIPSCompliant
    {
        public static string EncryptAES(string plainText, string passPhrase, string salt, int iterations = 1000)
        {
            using (var aes = CreateAes(passPhrase, salt, iterations))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptAES(string encryptedText, string passPhrase, string salt, int iterations = 1000)
        {
            using (var aes = CreateAes(passPhrase, salt, iterations))
            using (var decryptor = aes.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(encryptedText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static Aes CreateAes(string passPhrase, string salt, int iterations)
        {
            if (string.IsNullOrEmpty(passPhrase) || string.IsNullOrEmpty(salt))
                throw new ArgumentException("A passphrase and a salt are required.");
            var derive = new Rfc2898DeriveBytes(passPhrase, Encoding.UTF8.GetBytes(salt.PadRight(8, '0')), iterations);
            var aes = Aes.Create();
            aes.Key = derive.GetBytes(32);
            aes.IV = derive.GetBytes(16);
            return aes;
        }
    }
}
