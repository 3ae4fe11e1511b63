/*
 * Groups a compression component and an extraction component behind one service, exposing each as
 * a property; the three methods marked obsolete simply forward to those components with their
 * arguments unchanged.
 */
using System;
using System.IO;
using System.Linq;

namespace SelteRo.Common2.Services.IO.Zip.Implementation
{
    internal class ZipService : IZipService
    {
        private readonly IZipCompress _compress;
        private readonly IZipExtract _extract;

        /// <summary>
        /// Both components come from the caller and are stored without null checks, so a null only
        /// surfaces when its property or a forwarding method is used.
        /// </summary>
        public ZipService(IZipCompress zipUtilsCompress, IZipExtract zipUtilsExtract)
        {
            _compress = zipUtilsCompress;
            _extract = zipUtilsExtract;
        }

        public IZipCompress Compress => _compress;

        public IZipExtract Extract => _extract;

        [Obsolete("Not in use in 1.23")]
        public void ExtractToDirectory(string sourceZipPath, string destinationDirectoryName, bool overwrite)
        {
            Extract.ExtractToDirectory(sourceZipPath, destinationDirectoryName, overwrite);
        }

        [Obsolete("Not in use in 1.23")]
        public void ExtractToDirectory(Stream inputZipStream, string destinationDirectoryName, bool overwrite)
        {
            Extract.ExtractToDirectory(inputZipStream, destinationDirectoryName, overwrite);
        }

        [Obsolete("Not in use in 1.23")]
        public void Zip(string sourceDirectoryName, string destinationZipPath, eCompressionLevel compressionLevel, bool includeBaseDirectory)
        {
            Compress.Zip(sourceDirectoryName, destinationZipPath, compressionLevel, includeBaseDirectory);
        }
    }
}
