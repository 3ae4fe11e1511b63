/*
 * File and folder operations behind an interface. They cover path combining, normalizing and
 * resolving; reading and writing; listing files and folders by predicate or search pattern; and
 * copy, delete, rename and attribute changes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Web;
using SelteRo.Common;
using SelteRo.Common.Extensions;
using SelteRo.Common2.Services.Caching;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Instrumentation;

namespace SelteRo.Common2.Services.IO
{
    public interface IOService
    {
        string CombinePaths(params string[] paths);

        string ReadAllText(string filePath);
        void WriteFile(string filePath, string fileContent);
        void WriteFile(string filePath, Stream streamToWrite);

        /// <summary>
        /// The default pattern "*" matches every file name.
        /// </summary>
        IEnumerable<FileInfo> EnumerateFiles(string folderPath, string searchPattern = "*");
        /// <summary>
        /// These two filter paths with a predicate on the path string instead of a search pattern.
        /// </summary>
        IEnumerable<string> GetFiles(string folderPath, Func<string, bool> predicate);
        IEnumerable<string> GetFilesRecursive(string folderPath, Func<string, bool> predicate);

        string GetFileName(string filePath);
        /// <summary>
        /// Both flags are required, so each caller decides whether to replace an existing target
        /// and whether to create missing folders.
        /// </summary>
        void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite, bool createFolderStructure);
        void DeleteFile(string filePath);
        string GetFolderPath(string fileOrFolderPath);
        void CreateFolder(string folderPath);
        void DeleteFolder(string folderPath);
        void DeleteFolderRecursive(string folderPath);

        bool FileExists(string filePath);
        bool FolderExists(string folderPath);
        string RenameFolder(string folderPath, string newFolderName);

        string NormalizePath(string fileOrFolderPath);
        /// <summary>
        /// The isFile flag states whether the path names a file or a folder, which the one-argument
        /// form leaves unstated.
        /// </summary>
        string NormalizePath(string fileOrFolderPath, bool isFile);

        IEnumerable<string> GetFolders(string rootFolderPath);

        string GetFolderName(string folderPath);

        /// <summary>
        /// Despite the parameter name, any FileAttributes value can be passed.
        /// </summary>
        void SetAttributes(string file, FileAttributes normal);

        string GetExtension(string filePath);

        /// <summary>
        /// Expects an absolute path as input.
        /// </summary>
        string ResolvePath(string absoluteFileOrFolderPath);

        IEnumerable<string> GetFoldersRecursive(string rootFolderPath);


        bool IsPathRooted(string path);
    }
}
