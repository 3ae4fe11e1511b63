/*
 * Generates AES and RSA key objects of a size the caller chooses.
 */
using SelteRo.Common2.Model.Security.Cryptography;

namespace SelteRo.Common2.Services.Security.Cryptography
{
    public interface ICryptoKeyGenerator
    {
        AesKey GenerateAesKey(int keySize);
        RsaKey GenerateRsaKey(int keySize);
    }
}
