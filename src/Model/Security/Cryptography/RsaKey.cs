/*
 * Immutable holder for a public and a private key as strings, assigned only through the
 * constructor and never changed afterwards.
 */
namespace SelteRo.Common2.Model.Security.Cryptography
{
    public class RsaKey
    {        
        public string PublicKey { get; }
        public string PrivateKey { get; }

        public RsaKey(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }
    }
}
