/*
 * Converts byte arrays to hex strings and back.
 */
namespace SelteRo.Common2.Services.Serialization
{
    public interface IConvertService
    {
        string ByteArrayToHexString(byte[] bytes);
        byte[] HexStringToByteArray(string hexString);
    }
}
