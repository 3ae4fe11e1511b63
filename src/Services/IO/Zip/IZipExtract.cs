/*
 * Extracts zip content from a path or stream, either whole to a directory or selected entries to
 * disk or to a callback.
 */
using System;
using System.IO;

namespace SelteRo.Common2.Services.IO.Zip
{
    public interface IZipExtract
    {
        void ExtractFilesToDisk(string sourceZip, DirectoryInfo targetDirectory, bool overwrite, params string[] files);
        /// <summary>
        /// The callback takes a Stream and a string for each extracted file; files is params, so it
        /// may be passed with no entries.
        /// </summary>
        void ExtractFilesToStream(string sourceZip, Action<Stream, string> extractedFile, params string[] files);
        void ExtractFilesToStream(Stream sourceStream, Action<Stream, string> extractedFile, params string[] files);
        void ExtractToDirectory(string sourceZipPath, string destinationDirectoryName, bool overwrite);
        void ExtractToDirectory(Stream inputZipStream, string destinationDirectoryName, bool overwrite);
    }
}
