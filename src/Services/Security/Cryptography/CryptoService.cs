/*
 * Encrypts and decrypts strings with DNN's FIPSCompliant AES helpers, optionally turning the
 * Base64 ciphertext into lowercase hex and back. The short overloads take the pass phrase from the
 * web configuration's decryption key and the salt from the host GUID, then defer to the full
 * overloads. Decryption succeeds only with the same pass phrase, salt, iteration count and hex
 * setting that were used to encrypt.
 */
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Dnn;
using DotNetNuke.Security;
using System;

namespace SelteRo.Common2.Services.Security.Cryptography
{
    public class CryptoService : ICryptoService
    {
        private readonly IWebConfiguration webConfiguration;
        private readonly IHostService hostService;

        public CryptoService(IWebConfiguration webConfiguration, IHostService hostService)
        {
            this.webConfiguration = webConfiguration;
            this.hostService = hostService;
        }

        public string EncryptAes(string plainText, bool toHexStr = false, int iterations = 1000)
        {
            return EncryptAes(
                plainText, 
                this.webConfiguration.GetDecryptionKey(), 
                this.hostService.HostGuid, 
                toHexStr,
                iterations
            );
        }

        public string EncryptAes(string plainText, string passPhrase, string salt, bool toHexStr = false, int iterations = 1000)
        {
            // The helper's result is treated as Base64 text; the hex form has two characters for
            // every ciphertext byte.
            var result = FIPSCompliant.EncryptAES(plainText, passPhrase, salt, iterations);
            if (toHexStr)
            {
                result = this.FromBase64ToHex(result);
            }

            return result;
        }

        public string DecryptAes(string encryptedText, bool fromHexStr = false, int iterations = 1000)
        {
            return DecryptAes(
                encryptedText, 
                this.webConfiguration.GetDecryptionKey(), 
                this.hostService.HostGuid, 
                fromHexStr,
                iterations
            );
        }

        public string DecryptAes(string encryptedText, string passPhrase, string salt, bool fromHexStr = false, int iterations = 1000)
        {
            if (fromHexStr)
            {
                // Hex input is turned back into Base64 first, because the decrypt helper takes the
                // same text form that the encrypt helper returned.
                encryptedText = this.FromHexToBase64(encryptedText);
            }

            return FIPSCompliant.DecryptAES(encryptedText, passPhrase, salt, iterations);
        }

        private string FromBase64ToHex(string b64)
        {
            if (b64 == null) throw new ArgumentNullException(nameof(b64));
            // Produces lowercase hex with no separators; for example, bytes 0x0A and 0xFF become
            // "0aff".
            return BitConverter.ToString(Convert.FromBase64String(b64)).Replace("-", "").ToLower();
        }

        private string FromHexToBase64(string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));

            // Takes two hex digits per byte, so an odd trailing digit is dropped and a non-hex
            // pair makes Convert.ToByte throw. For "0aff" the bytes are 0x0A and 0xFF, and the
            // result is "Cv8=".
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return Convert.ToBase64String(bytes);
        }
    }
}
