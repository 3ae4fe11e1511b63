/*
 * Groups zip creation and extraction behind the Compress and Extract properties and keeps older
 * direct methods marked obsolete; eCompressionLevel, declared here, is shared with IZipCompress.
 */
using System;
using SelteRo.Common2.Services.IO.Zip;

namespace SelteRo.Common2.Services.IO
{
    public interface IZipService
    {
        IZipCompress Compress { get; }
        IZipExtract Extract { get; }

        /// <summary>
        /// The three obsolete methods have the same signatures as members reachable through
        /// Compress and Extract.
        /// </summary>
        [Obsolete("Not in use in 1.23")]
        void Zip(string sourceDirectoryName, string destinationZipPath, eCompressionLevel compressionLevel, bool includeBaseDirectory);
        
        [Obsolete("Not in use in 1.23")]
        void ExtractToDirectory(string sourceZipPath, string destinationDirectoryName, bool overwrite);
        
        [Obsolete("Not in use in 1.23")]
        void ExtractToDirectory(System.IO.Stream inputZipStream, string destinationDirectoryName, bool overwrite);
    }

    public enum eCompressionLevel
    {
        Optimal,
        Fastest,
        NoCompression
    }
}
