/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as hex text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelteRo.Common2.Services.Security.Cryptography
{
    public class HasherService : IHasherService
    {
        public string GetSha256Hash(string content)
        {
            using (var sha256Hash = SHA256.Create())
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] data = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(content));

                var sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" writes two lowercase digits per byte, padding with a zero, so the
                    // 32-byte digest always gives 64 characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
        }
    }
}
