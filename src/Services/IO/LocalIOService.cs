using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelteRo.Common2.Services.IO
{
    public class LocalIOService : IOService
    {
        public string CombinePaths(params string[] paths)
        {
            return Path.Combine(paths);
        }

       public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public bool FolderExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        /// <summary>
        /// With createFolderStructure the destination's parent folder is made first, because
        /// File.Copy throws when the target folder is missing.
        /// </summary>
        public void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite, bool createFolderStructure)
        {
            if (createFolderStructure)
            {
                var folder = GetFolderPath(destinationFilePath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            File.Copy(sourceFilePath, destinationFilePath, overwrite);
        }

        public void CreateFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        public void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        /// <summary>
        /// Returns all the files in the specified folder.
        /// Note: Does not dive into recursive folders.
        /// </summary>
        /// <param name="folderPath">Root Folder Path</param>
        /// <param name="searchPattern">Wildcard search pattern (i.e. *.txt, *.jpg)</param>
        public IEnumerable<FileInfo> EnumerateFiles(string folderPath, string searchPattern = "*")
        {
            // EnumerateFiles yields lazily, so a missing folder or access error can surface while
            // iterating rather than at this call.
            var dir = new DirectoryInfo(folderPath);      
            return dir.EnumerateFiles(searchPattern);
        }

        public IEnumerable<string> GetFiles(string folderPath, Func<string, bool> predicate)
        {
            return Directory.GetFiles(folderPath).Where(predicate);
        }

        /// <summary>
        /// Returns all the files under specified folder and it's sub-folders.
        /// </summary>
        /// <param name="folderPath">Root Folder</param>
        /// <param name="predicate">Predicate for querying the file system.</param>
        public IEnumerable<string> GetFilesRecursive(string folderPath, Func<string, bool> predicate)
        {
            // The root is listed first, then every subfolder in breadth-first order; the predicate
            // sees full file paths.
            foreach (var folder in new string[] { folderPath }.Concat(GetFoldersRecursive(folderPath)))
            {
                var currFiles = Directory.GetFiles(folder).Where(predicate);
                foreach (var f in currFiles)
                {
                    yield return f;
                }
            }
        }

        public IEnumerable<string> GetFolders(string rootFolderPath)
        {
            return Directory.GetDirectories(rootFolderPath).AsEnumerable();
        }

        /// <summary>
        /// Breadth-first walk using a queue: all direct children come before grandchildren, and the
        /// root itself is not yielded. Being an iterator, nothing is read until enumeration starts.
        /// </summary>
        public IEnumerable<string> GetFoldersRecursive(string rootFolderPath)
        {
            var folderQueue = new Queue<string>();

            var folderToProcess = rootFolderPath;

            foreach (var sub in Directory.GetDirectories(folderToProcess))
            {
                folderQueue.Enqueue(sub);
            }

            while (folderQueue.Any())
            {
                folderToProcess = folderQueue.Dequeue();

                yield return folderToProcess;

                foreach (var sub in Directory.GetDirectories(folderToProcess))
                {
                    folderQueue.Enqueue(sub);
                }
            }
        }

        /// <summary>
        /// Returns the folder of the provided file or folder.
        /// <br/>
        /// If the function is used on a folder, it will return it's parent folder.
        /// <br/>
        /// If the function is used on a file, it will return the file's folder.
        /// </summary>
        /// <param name="fileOrFolderPath">
        /// An URI to a file (i.e. data/foo.bar) or
        /// An URI to a folder ending with a slash (i.e. foo/bar/)
        /// </param>
        /// <returns>Returns the parent folder for the provided URI</returns>
        public string GetFolderPath(string fileOrFolderPath)
        {
            return Path.GetDirectoryName(fileOrFolderPath);
        }

        public string GetFolderName(string folderPath)
        {
            // For a path ending in a slash, e.g. "foo/bar/", GetDirectoryName gives "foo/bar" and
            // GetFileName then gives "bar"; without the slash, "foo/bar" yields "foo".
            return Path.GetFileName(Path.GetDirectoryName(folderPath));
        }

        public void DeleteFolder(string folderPath)
        {
            // Non-recursive delete throws when the folder is not empty.
            Directory.Delete(folderPath);
        }

        /// <summary>
        /// Deletes the folder and all subfolders and files in it.
        /// </summary>
        public void DeleteFolderRecursive(string folderPath)
        {
            Directory.Delete(folderPath, true);
        }


        /// <summary>
        /// Ensures that the Path syntax is normalized.
        /// This means for directories, ensuring the path ends in a slash.
        /// For files, the path is rebuilt from its folder and file name.
        /// </summary>
        /// <param name="fileOrFolderPath">File path or folder path.</param>
        /// <returns>Normalized version fo the specified path</returns>
        public string NormalizePath(string fileOrFolderPath)
        {
            // A trailing separator marks a folder: "a/b/" becomes "a\b\" since GetDirectoryName
            // drops only the final empty segment.
            if (fileOrFolderPath.EndsWith("/") || fileOrFolderPath.EndsWith("\\"))
            {
                return Path.GetDirectoryName(fileOrFolderPath) + "\\";
            }

            return CombinePaths(Path.GetDirectoryName(fileOrFolderPath), Path.GetFileName(fileOrFolderPath));
        }

        public string NormalizePath(string fileOrFolderPath, bool isFile)
        {
            if (isFile)
            {
                return CombinePaths(Path.GetDirectoryName(fileOrFolderPath), Path.GetFileName(fileOrFolderPath));
            }
            else
            {
                // Folder form always ends with a backslash, e.g. "a/b" becomes "a\b\".
                return CombinePaths(Path.GetDirectoryName(fileOrFolderPath), Path.GetFileName(fileOrFolderPath)) + "\\";
            }
        }

        /// <summary>
        /// If the provided mixed path is absolute, resolved physical path will be returned.
        /// <br/>
        /// </summary>
        /// <param name="absoluteFileOrFolderPath">Absoulte path to the folder or file.</param>
        /// <returns>Resolved path</returns>
        public string ResolvePath(string absoluteFileOrFolderPath)
        {
            // A rooted path whose root is just "\" (e.g. "\foo") is drive-relative, so it is
            // rejected along with relative paths.
            if (!Path.IsPathRooted(absoluteFileOrFolderPath) || Path.GetPathRoot(absoluteFileOrFolderPath) == "\\")
            {
                throw new ArgumentException("Provided path is not absolute. (value starting with / or \\ is not accepted either)", nameof(absoluteFileOrFolderPath));
            }

            return Path.GetFullPath(absoluteFileOrFolderPath);
        }

        public string RenameFolder(string folderPath, string newFolderName)
        {
            // Trailing separators are trimmed first; otherwise GetDirectoryName("a/b/") would
            // return "a/b" and the rename would land inside the folder itself.
            var parentFolder = this.GetFolderPath(folderPath.TrimEnd(new char[] { '/', '\\' }));
            var destFolderPath = this.CombinePaths(parentFolder, newFolderName);
            Directory.Move(folderPath, destFolderPath);

            return destFolderPath;
        }

        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public void WriteFile(string filePath, string fileContent)
        {
            File.WriteAllText(filePath, fileContent);
        }

        public void WriteFile(string filePath, Stream streamToWrite)
        {
            // File.Create truncates an existing file; the stream is copied from its current
            // position.
            using (FileStream fileStream = File.Create(filePath))
            {
                streamToWrite.CopyTo(fileStream);
            }
        }

        public void SetAttributes(string file, FileAttributes fileAttributes)
        {
            File.SetAttributes(file, fileAttributes);
        }

        public string GetExtension(string filePath)
        {
            return Path.GetExtension(filePath);
        }

        public bool IsPathRooted(string path)
        {
            return Path.IsPathRooted(path);
        }
    }
}
