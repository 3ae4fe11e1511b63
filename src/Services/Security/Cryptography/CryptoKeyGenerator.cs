/*
 * Creates fresh AES and RSA keys after checking the requested size against a fixed list of allowed
 * sizes. AES keys come back as Base64 IV and key text, and RSA keys come back as XML.
 */
using SelteRo.Common2.Model.Security.Cryptography;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;

namespace SelteRo.Common2.Services.Security.Cryptography
{
    public class CryptoKeyGenerator : ICryptoKeyGenerator
    {
        private static int[] validAesKeySized = { 128, 192, 256 };
        /// <summary>
        /// Multiples of 1024 from 1024 up to 16384 inclusive, sixteen sizes in all; 3072 passes and
        /// 1536 is rejected.
        /// </summary>
        private static int[] validRsaKeySized = Enumerable.Range(1, 100).Select(v => v * 1024).TakeWhile(v => v <= 16384).ToArray();

        public AesKey GenerateAesKey(int keySize)
        {
            if (!validAesKeySized.Contains(keySize))
                throw new ArgumentException(string.Format("Invalid key size requested: {0}", keySize), nameof(keySize));

            using (var aes = new AesCryptoServiceProvider())
            {
                // The size is set before Key and IV are read, so the generated key has that size;
                // a 256 request yields a 32-byte key.
                aes.KeySize = keySize;
                return new AesKey(Convert.ToBase64String(aes.IV), Convert.ToBase64String(aes.Key));
            }
        }

        public RsaKey GenerateRsaKey(int keySize)
        {
            if (!validRsaKeySized.Contains(keySize))
                throw new ArgumentException(string.Format("Invalid key size requested: {0}", keySize), nameof(keySize));

            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                // The first XML holds only the public parameters; the second also carries the
                // private ones.
                return new RsaKey(
                    rsa.ToXmlString(false),
                    rsa.ToXmlString(true)
                );
            }
        }
    }
}
