/*
 * Creates zip archives either as a file built from a directory or as in-memory bytes built from
 * several folders.
 */
namespace SelteRo.Common2.Services.IO.Zip
{
    public interface IZipCompress
    {
        void Zip(string sourceDirectoryName, string destinationZipPath, eCompressionLevel compressionLevel,
            bool includeBaseDirectory);

        byte[] ArchiveFolder(params FolderZipOptions[] folders);
    }
}
