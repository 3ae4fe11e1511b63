/*
 * Wraps the HexStrings helper so that hex-to-bytes and bytes-to-hex conversion can be reached
 * through the IConvertService interface.
 */
using PlantAnApp.Lib.Helpers.Types.Converters;

namespace SelteRo.Common2.Services.Serialization
{
    public class ConvertService : IConvertService
    {
        public byte[] HexStringToByteArray(string hexString)
        {
            return HexStrings.HexStringToByteArray(hexString);
        }

        public string ByteArrayToHexString(byte[] bytes)
        {
            return HexStrings.ByteArrayToHexString(bytes);
        }
    }
}
