/*
 * Immutable pair of an initialization vector and a key, both strings set once by the constructor.
 */
namespace SelteRo.Common2.Model.Security.Cryptography
{
    public class AesKey
    {
        public string IV { get; }
        public string Key { get; }

        public AesKey(string iv, string key)
        {
            IV = iv;
            Key = key;
        }
    }
}
