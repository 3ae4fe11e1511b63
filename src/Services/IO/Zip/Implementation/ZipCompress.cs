/*
 * Builds zip archives, either straight from a directory through ZipFile or in memory from a set of
 * folder options. On the in-memory path each folder is walked recursively: files are filtered by
 * name suffix and creation time, copied to a prefixed clone beside the original, added from that
 * clone under a path trimmed relative to the chosen folder, and the clones are deleted once the
 * folder's files are done. The finished archive is returned as a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace SelteRo.Common2.Services.IO.Zip.Implementation
{
    internal class ZipCompress : IZipCompress
    {
        /// <summary>
        /// Prefix for the temporary copies; it is also stripped from every entry name, wherever it
        /// appears in the path.
        /// </summary>
        private const string clonePrefix = "cloneFile_";

        public void Zip(string sourceDirectoryName, string destinationZipPath, eCompressionLevel compressionLevel, bool includeBaseDirectory)
        {
            ZipFile.CreateFromDirectory(sourceDirectoryName, destinationZipPath, ConvertCompressionLevel(compressionLevel), includeBaseDirectory, Encoding.UTF8);
        }

        public byte[] ArchiveFolder(params FolderZipOptions[] folders)
        {
            byte[] result = null;
            using (var stream = new MemoryStream())
            {
                using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var folder in folders)
                    {
                        var path = folder.Name;
                        var folderOffset = GetFolderOffset(folder);
                        CompressFolder(path, zipArchive, folderOffset, folder.IncludeSubfolders, folder.ExceptFile, folder.Since);
                    }
                }
                // The buffer is read only after the archive is disposed, since disposal writes the
                // zip's central directory; the archive was opened with leaveOpen so the memory
                // stream survives that disposal.
                result = stream.ToArray();
            }
            return result;
        }

        private void CompressFolder(string path, ZipArchive zipArchive, int folderOffset, bool includeSubfolders, string exceptFile, DateTime? since)
        {
            // A missing folder adds nothing to the archive and raises no error.
            if (!Directory.Exists(path))
            {
                return;
            }

            var files = FilterFiles(path, exceptFile);
            var cloneFilesPath = new List<string>();
            foreach (var filePath in files)
            {
                try
                {
                    FileInfo fi = new FileInfo(filePath);

                    
                    if (FileIsNotOk(fi, since))
                    {
                        continue;
                    }

                    //Clone file to avoid blocking files being used by others
                    var cloneFilePath = CloneFile(path, fi, cloneFilesPath);

                    //Deletes the first part of the file path based on the select folder
                    var relativeFilePath = ClearFilePath(cloneFilePath, folderOffset);

                    var newEntry = zipArchive.CreateEntry(relativeFilePath, CompressionLevel.Optimal);
                    newEntry.LastWriteTime = fi.LastWriteTime;

                    //Copy clone file to attachment
                    CopyFileContentToEntry(newEntry, cloneFilePath);
                }
                catch (Exception ex)
                {
                    // Clones made so far in this folder are deleted before the failure propagates,
                    // wrapped with the path of the original file.
                    RemoveCloneFiles(cloneFilesPath);
                    throw new Exception("Error archiving file: " + filePath + ".", ex);
                }
            }

            //Remove the clone files
            RemoveCloneFiles(cloneFilesPath);

            // Recursion starts only after this folder's clones are removed, so each level cleans
            // up its own copies; subfolders inherit the top folder's offset so entry names keep
            // their subfolder path.
            if (includeSubfolders)
            {
                var subfolders = Directory.GetDirectories(path);
                foreach (var d in subfolders)
                {
                    CompressFolder(d, zipArchive, folderOffset, true, exceptFile, since);
                }
            }
        }

        private int GetFolderOffset(FolderZipOptions zipOptions)
        {
            var path = zipOptions.Name;

            // Full-path mode keeps the whole path; otherwise the offset skips the folder name plus
            // its separator, e.g. C:\data (7 characters) gives 8, so C:\data\x.txt trims to x.txt.
            return zipOptions.UseFullPath ? 0 : path.Length + (!path.EndsWith("\\") ? 1 : 0);
        }

        /// <summary>
        /// Example: with offset 8 from C:\data, the clone C:\data\sub\cloneFile_a.txt trims to
        /// sub\cloneFile_a.txt; IndexOf finds no \Portals\ and returns -1, so the next step keeps
        /// the whole string, and the result ends as sub/a.txt. When the segment is present,
        /// site\Portals\0\a.txt keeps Portals\0\a.txt.
        /// </summary>
        private string ClearFilePath(string filePath, int folderOffset)
        {
            //Cleans the computed path from the filePath, generating a relative path
            var relativeFilePath = filePath.Substring(folderOffset);

            //Remove the portals path + 1 char for the / from the path
            relativeFilePath = relativeFilePath.Substring(relativeFilePath.IndexOf("\\Portals\\") + 1);

            relativeFilePath = ClearPath(relativeFilePath);
            relativeFilePath = relativeFilePath.Replace(clonePrefix, String.Empty);

            return relativeFilePath;
        }

        private string ClearPath(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }

            // A rooted path loses its drive or root, and backslashes become the forward slashes
            // that zip entry names use.
            if (Path.IsPathRooted(name))
            {
                name = name.Substring(Path.GetPathRoot(name).Length);
            }

            name = name.Replace("\\", "/");

            // trim any leading slashes
            while (name.Length > 0 && name[0] == '/')
            {
                name = name.Remove(0, 1);
            }

            return name;
        }

        private bool FileIsNotOk(FileInfo fi, DateTime? since)
        {
            // Local creation time is compared with since as given; a file is also excluded when
            // its creation time is more than 8 days away from now in either direction, because of
            // the absolute value.
            if (since != null && fi.CreationTime < since)
            {
                return true;
            }

            var daysFromNow = Math.Abs((fi.CreationTimeUtc - DateTime.UtcNow).TotalDays);
            if (daysFromNow > 8) //older than 8 days
            {
                return true;
            }

            return false;
        }

        private void RemoveCloneFiles(List<string> cloneFilesPath)
        {
            if (cloneFilesPath != null)
            {
                foreach (var clone in cloneFilesPath)
                {
                    if (clone != null)
                    {
                        if (File.Exists(clone))
                        {
                            File.Delete(clone);
                        }
                    }
                }
            }
        }

        private string[] FilterFiles(string directoryPath, string exceptFile)
        {
            var files = Directory.GetFiles(directoryPath);
            if (!String.IsNullOrWhiteSpace(exceptFile))
            {
                // The match is a plain suffix test on the full path, so an exceptFile of a.txt
                // also drops data.txt.
                files = files.Where(file => !file.EndsWith(exceptFile))
                            .ToArray();
            }
            return files;
        }

        private string CloneFile(string path, FileInfo fi, List<string> cloneFilesPath)
        {
            //Clone file to avoid locking problems
            var filePathClone = System.IO.Path.Combine(path, clonePrefix + fi.Name);
            // The copy overwrites any earlier clone of the same name and is recorded before use,
            // so the caller can delete it even if archiving later fails.
            fi.CopyTo(filePathClone, true);
            cloneFilesPath.Add(filePathClone);

            return filePathClone;
        }

        private void CopyFileContentToEntry(ZipArchiveEntry newEntry, string fileClonePath)
        {
            using (var originalStream = File.OpenRead(fileClonePath))
            using (var entry = newEntry.Open())
            {
                originalStream.CopyTo(entry);
            }
        }

        private CompressionLevel ConvertCompressionLevel(eCompressionLevel eCompressionLevel)
        {
            switch (eCompressionLevel)
            {
                case eCompressionLevel.Fastest:
                    return CompressionLevel.Fastest;
                case eCompressionLevel.NoCompression:
                    return CompressionLevel.NoCompression;
                case eCompressionLevel.Optimal:
                // Any unrecognised value falls back to Optimal.
                default:
                    return CompressionLevel.Optimal;
            }
        }
    }
}
