/*
 * Computes a SHA-256 hash of a string and returns it as a string.
 */
namespace SelteRo.Common2.Services.Security.Cryptography
{
    public interface IHasherService
    {
        string GetSha256Hash(string content);
    }
}
