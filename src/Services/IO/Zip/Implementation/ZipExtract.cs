/*
 * Extracts zip entries either to disk or to a caller-supplied callback. Every callback path
 * funnels into ExtractZip, which opens the archive, skips directory entries, filters by name and
 * hands each entry's open stream to the callback one at a time; the disk variant's callback
 * resolves the target path, refuses anything outside the DNN application path or the target
 * directory, applies the overwrite rule and copies the bytes. The ExtractToDirectory methods take
 * a separate route that recreates the archive's folder structure under a destination directory
 * with the same containment check.
 */
using PlantAnApp.Lib.Helpers.Types.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace SelteRo.Common2.Services.IO.Zip.Implementation
{
    internal class ZipExtract : IZipExtract
    {
        public void ExtractFilesToDisk(string sourceZip, DirectoryInfo targetDirectory, bool overwrite, params string[] files)
        {
            // The overwrite flag becomes a callback that ignores its arguments and returns the
            // flag for every existing file.
            ExtractFilesToDisk(sourceZip, targetDirectory, (fs, fname) => overwrite, files);
        }

        public void ExtractFilesToStream(string sourceZip, Action<Stream, string> extractedFile, params string[] files)
        {
            // A null or empty list means every entry; otherwise entry full names are matched
            // case-insensitively against the list, so a file inside a folder must be named with
            // its folder path.
            if ((files == null) || files.Length == 0)
            {
                ExtractZip(sourceZip, extractedFile, file => true);
            }
            else
            {
                ExtractZip(sourceZip, extractedFile, file => files.Any(f => f.Equals(file, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public void ExtractFilesToStream(Stream sourceStream, Action<Stream, string> extractedFile, params string[] files)
        {
            if ((files == null) || files.Length == 0)
            {
                // leaveOpen is true here, so the caller's stream stays open after extraction.
                ExtractZip(sourceStream, extractedFile, file => true, true);
            }
            else
            {
                ExtractZip(sourceStream, extractedFile, file => files.Any(f => f.Equals(file, StringComparison.OrdinalIgnoreCase)), true);
            }
        }

        public void ExtractToDirectory(string sourceZipPath, string destinationDirectoryName, bool overwrite)
        {
            using (ZipArchive zipArchive = ZipFile.Open(sourceZipPath, ZipArchiveMode.Read, Encoding.UTF8))
            {
                InternalExtractToDirectory(zipArchive, destinationDirectoryName, overwrite);
            }
        }

        public void ExtractToDirectory(Stream inputZipStream, string destinationDirectoryName, bool overwrite)
        {
            // The caller keeps ownership of the stream; the archive leaves it open.
            using (ZipArchive zipArchive = new ZipArchive(inputZipStream, ZipArchiveMode.Read, true, Encoding.UTF8))
            {
                InternalExtractToDirectory(zipArchive, destinationDirectoryName, overwrite);
            }
        }

        private void InternalExtractToDirectory(ZipArchive source, string destinationDirectoryName, bool overwrite)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destinationDirectoryName == null)
            {
                throw new ArgumentNullException("destinationDirectoryName");
            }

            string fullPath = Directory.CreateDirectory(destinationDirectoryName).FullName;
            // The trailing separator stops a sibling with a longer name from passing the prefix
            // check, e.g. C:\out\ rejects C:\output\x.txt, which C:\out alone would accept.
            string basePath = WithTrailingSeparator(fullPath);

            foreach (var zipAchiveEntry in source.Entries)
            {
                // GetFullPath resolves .. segments, so an entry named ../x.txt under C:\out
                // becomes C:\x.txt and fails the check below before anything is written.
                String completeFileName = Path.GetFullPath(Path.Combine(fullPath, zipAchiveEntry.FullName));

                if (!completeFileName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
                }

                string fileName = Path.GetFileName(completeFileName);
                // Entries ending in '\' or '/' are directories
                if (fileName.Length == 0)
                {
                    // A directory entry that carries bytes is treated as malformed and aborts the
                    // whole extraction; entries already written stay on disk.
                    if (zipAchiveEntry.Length != 0L)
                    {
                        throw new IOException("Zip entry name ends in directory separator character but contains data.");
                    }
                    Directory.CreateDirectory(completeFileName);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    // With overwrite false, an existing file is kept and the entry is skipped.
                    if (overwrite || !File.Exists(completeFileName))
                        zipAchiveEntry.ExtractToFile(completeFileName, overwrite);
                }
            }
        }

        private void ExtractFilesToDisk(string sourceZip, DirectoryInfo targetDirectory,
            Func<Stream, string, bool> handleOverwrite = null,
            params string[] files)
        {
            ExtractFilesToStream(sourceZip, (fileStream, fileName) =>
            {
                // The DNN root check runs per extracted file, so an archive with no matching
                // entries never triggers it.
                if (!targetDirectory.FullName.StartsWith(DotNetNuke.Common.Globals.ApplicationMapPath))
                {
                    throw new Exception(string.Format(
                            "You cannot extract files outside the DNN aplication path.\nApplication path: {0}\ntargetDirectory: {1}",
                            DotNetNuke.Common.Globals.ApplicationMapPath,
                            targetDirectory.FullName));
                }

                string targetBasePath = WithTrailingSeparator(Path.GetFullPath(targetDirectory.FullName));
                string destinationFileName = Path.GetFullPath(Path.Combine(targetDirectory.FullName, fileName));

                if (!destinationFileName.StartsWith(targetBasePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
                }

                // A missing file is always written; an existing one is replaced only when an
                // overwrite callback exists and returns true for it.
                if (File.Exists(destinationFileName) && ((handleOverwrite == null) || !handleOverwrite(fileStream, destinationFileName)))
                {
                    return;
                }

                string destinationFolder = Path.GetDirectoryName(destinationFileName);
                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }

                using (FileStream fs = File.Create(destinationFileName))
                {
                    fileStream.CopyTo(fs);
                }
            }, files);
        }

        /// <summary>
        /// Example: C:\out becomes C:\out\ with the platform separator, while a path already ending
        /// in either separator is returned unchanged.
        /// </summary>
        private static string WithTrailingSeparator(string path)
        {
            if (path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }

        private void ExtractZip(string sourceZip, Action<Stream, string> extractedFileStream,
            Func<string, bool> acceptFile = null)
        {
            using (FileStream fs = File.OpenRead(sourceZip))
            {
                // Passing leaveOpen false lets the archive close the file stream; the surrounding
                // using then disposes it again, which FileStream tolerates.
                ExtractZip(fs, extractedFileStream, acceptFile, false);
            }
        }

        private void ExtractZip(Stream sourceStream, Action<Stream, string> extractedFileStream,
            Func<string, bool> acceptFile = null, bool leaveOpen = false)
        {
            ZipArchive za = null;
            try
            {
                za = new ZipArchive(sourceStream, ZipArchiveMode.Read, leaveOpen);

                foreach (ZipArchiveEntry zi in za.Entries)
                {
                    // IsDirectory is an extension from a helper library; whatever it reports as a
                    // directory is skipped and never reaches the filter.
                    if (zi.IsDirectory())
                    {
                        continue; //a dir, we dont worry
                    }

                    var fileName = zi.FullName;
                    if ((acceptFile == null) || acceptFile(fileName))
                    {
                        // Each entry stream is disposed as soon as the callback returns, so
                        // callbacks must not keep it.
                        using (Stream st = zi.Open()) //one by one
                        {
                            extractedFileStream(st, fileName);
                        }
                    }
                }
            }
            finally
            {
                if (za != null)
                    za.Dispose();
            }
        }
    }
}
