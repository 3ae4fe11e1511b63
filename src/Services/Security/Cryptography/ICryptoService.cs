/*
 * Encrypts and decrypts text with AES, with or without an explicit pass phrase and salt. The hex
 * flag and the iteration count, which defaults to 1000, must match between the encrypt and decrypt
 * calls.
 */
namespace SelteRo.Common2.Services.Security.Cryptography
{
    public interface ICryptoService
    {
        string EncryptAes(string plainText, bool toHexStr = false, int iterations = 1000);
        string EncryptAes(string plainText, string passPhrase, string salt, bool toHexStr = false, int iterations = 1000);
        string DecryptAes(string encryptedText, bool fromHexStr = false, int iterations = 1000);
        string DecryptAes(string encryptedText, string passPhrase, string salt, bool fromHexStr = false, int iterations = 1000);
    }
}
