// Stand-in for DNN's DotNetNuke.Services.FileSystem: folder mappings, folders and files of a portal's home directory on disk, their records kept by the in-memory site.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Services.FileSystem
{
    /// <summary>
    /// Empty in this stub. DNN's class carries static helpers for files and folders.
    /// </summary>
    public class FileSystemUtils
    {
    }

    /// <summary>Where a folder's files are kept: "Standard" and "Secure" on disk, "Database" in the site's records.</summary>
    public class FolderMappingInfo
    {
        public int FolderMappingID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string MappingName { get; set; }
        public string FolderProviderType { get; set; }

        internal bool InDatabase => FolderProviderType == "DatabaseFolderProvider";
    }

    public interface IFolderMappingController
    {
        FolderMappingInfo GetFolderMapping(int folderMappingID);
        FolderMappingInfo GetFolderMapping(int portalID, string mappingName);
        FolderMappingInfo GetDefaultFolderMapping(int portalID);
    }

    public class FolderMappingController : ComponentBase<IFolderMappingController, FolderMappingController>, IFolderMappingController
    {
        public FolderMappingInfo GetFolderMapping(int folderMappingID) =>
            InMemorySite.FolderMappings.ToList().FirstOrDefault(m => m.FolderMappingID == folderMappingID);

        public FolderMappingInfo GetFolderMapping(int portalID, string mappingName) =>
            InMemorySite.FolderMappings.ToList().FirstOrDefault(m => m.PortalID == portalID && string.Equals(m.MappingName, mappingName, StringComparison.OrdinalIgnoreCase));

        public FolderMappingInfo GetDefaultFolderMapping(int portalID) => GetFolderMapping(portalID, "Standard");
    }

    public interface IFileInfo
    {
        int FileId { get; }
        string FileName { get; }
        string RelativePath { get; }
        int PortalId { get; }
        string PhysicalPath { get; }
    }

    public interface IFolderInfo
    {
        int FolderID { get; set; }
        int PortalID { get; set; }
        string FolderPath { get; set; }
        string FolderName { get; }
        string PhysicalPath { get; }
        int ParentID { get; set; }
        int FolderMappingID { get; set; }
        FolderPermissionCollection FolderPermissions { get; }
    }

    public class FolderInfo : IFolderInfo
    {
        public int FolderID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        /// <summary>The path under the portal's home directory, with "/" and a trailing "/" ("" for the root).</summary>
        public string FolderPath { get; set; } = "";
        public string MappedPath { get; set; } = "";
        public int ParentID { get; set; } = -1;
        public int FolderMappingID { get; set; } = -1;
        public FolderPermissionCollection FolderPermissions { get; set; } = new FolderPermissionCollection();

        public string FolderName => Path.GetFileName(FolderPath.TrimEnd('/'));

        /// <summary>The folder on disk: the portal's home directory (the host's for portal -1) and the folder path.</summary>
        public string PhysicalPath => Path.Combine(FolderManager.HomeMapPath(PortalID), FolderPath.Replace('/', Path.DirectorySeparatorChar));
    }

    public class FileInfo : IFileInfo
    {
        public int FileId { get; set; } = -1;
        public int PortalId { get; set; } = -1;
        public string FileName { get; set; }
        public int FolderId { get; set; } = -1;
        public string Folder { get; set; } = "";
        public long Size { get; set; }
        public DateTime LastModificationTime { get; set; }

        /// <summary>The content of a file in a "Database" folder.</summary>
        internal byte[] Content { get; set; }

        public string RelativePath => Folder + FileName;
        public string PhysicalPath => Path.Combine(FolderManager.HomeMapPath(PortalId), Folder.Replace('/', Path.DirectorySeparatorChar), FileName);
    }

    public interface IFileManager
    {
        IFileInfo GetFile(int fileID);
        IFileInfo GetFile(IFolderInfo folder, string fileName);
        bool FileExists(IFolderInfo folder, string fileName);
        IFileInfo AddFile(IFolderInfo folder, string fileName, Stream fileContent);
        void DeleteFile(IFileInfo file);
    }

    /// <summary>The files of the site's folders: on disk, or in the records for "Database" folders.</summary>
    public class FileManager : ComponentBase<IFileManager, FileManager>, IFileManager
    {
        public virtual IFileInfo GetFile(int fileID) => InMemorySite.Files.ToList().FirstOrDefault(f => f.FileId == fileID);

        public virtual IFileInfo GetFile(IFolderInfo folder, string fileName) =>
            folder == null ? null : InMemorySite.Files.ToList().FirstOrDefault(f => f.FolderId == folder.FolderID && string.Equals(f.FileName, fileName, StringComparison.OrdinalIgnoreCase));

        public virtual bool FileExists(IFolderInfo folder, string fileName) => GetFile(folder, fileName) != null;

        /// <summary>Stores the content as the folder's file of that name, replacing a file already there.</summary>
        public virtual IFileInfo AddFile(IFolderInfo folder, string fileName, Stream fileContent)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));
            // Only the name is checked here. DNN's AddFile also rejects extensions that are not in
            // the host's allowed list.
            if (string.IsNullOrWhiteSpace(fileName) || Path.GetFileName(fileName) != fileName || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid file name '" + fileName + "'.", nameof(fileName));
            var content = new MemoryStream();
            fileContent?.CopyTo(content);
            lock (InMemorySite.Sync)
            {
                var file = (FileInfo)GetFile(folder, fileName) ?? new FileInfo { FileId = InMemorySite.NextId(), PortalId = folder.PortalID, FileName = fileName, FolderId = folder.FolderID };
                file.Folder = folder.FolderPath;
                file.Size = content.Length;
                file.LastModificationTime = DateTime.Now;
                if (FolderMappingController.Instance.GetFolderMapping(folder.FolderMappingID)?.InDatabase == true)
                    file.Content = content.ToArray();
                else
                {
                    Directory.CreateDirectory(folder.PhysicalPath);
                    // Secure folders are written like Standard ones here, under the file's own
                    // name. DNN's secure provider stores them with a ".resources" extension added.
                    File.WriteAllBytes(file.PhysicalPath, content.ToArray());
                }
                if (!InMemorySite.Files.Contains(file))
                    InMemorySite.Files.Add(file);
                return file;
            }
        }

        public virtual void DeleteFile(IFileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            lock (InMemorySite.Sync)
            {
                if (File.Exists(file.PhysicalPath) && (file as FileInfo)?.Content == null)
                    File.Delete(file.PhysicalPath);
                InMemorySite.Files.RemoveAll(f => f.FileId == file.FileId);
            }
        }
    }

    public interface IFolderManager
    {
        IFolderInfo GetFolder(int folderId);
        IFolderInfo GetFolder(int portalId, string folderPath);
        bool FolderExists(int portalId, string folderPath);
        IFolderInfo AddFolder(int portalId, string folderPath);
        IFolderInfo AddFolder(FolderMappingInfo folderMapping, string folderPath);
        IFolderInfo AddFolder(FolderMappingInfo folderMapping, string folderPath, string mappedPath);
        IFolderInfo MoveFolder(IFolderInfo folder, IFolderInfo destinationFolder);
        void RenameFolder(IFolderInfo folder, string newFolderName);
        IEnumerable<IFolderInfo> GetFolders(IFolderInfo parentFolder);
        IFolderInfo UpdateFolder(IFolderInfo folder);
        void DeleteFolder(IFolderInfo folder);
        IEnumerable<IFileInfo> GetFiles(IFolderInfo folder);
        int Synchronize(int portalId, string relativePath, bool isRecursive, bool syncFiles);
    }

    /// <summary>The folders of a portal's home directory: a record per folder, the folder itself on disk.</summary>
    public class FolderManager : ComponentBase<IFolderManager, FolderManager>, IFolderManager
    {
        internal static string HomeMapPath(int portalId) =>
            portalId == -1 ? Globals.HostMapPath : PortalController.Instance.GetPortal(portalId)?.HomeDirectoryMapPath
                ?? throw new ArgumentException("No portal " + portalId + ".", nameof(portalId));

        private static string Normalize(string folderPath) => PathUtils.Instance.FormatFolderPath((folderPath ?? "").Replace('\\', '/').TrimStart('/'));

        private static string ParentPath(string folderPath) =>
            folderPath.Length == 0 ? null : folderPath.Substring(0, folderPath.LastIndexOf('/', folderPath.Length - 2) + 1);

        public virtual IFolderInfo GetFolder(int folderId) => InMemorySite.Folders.ToList().FirstOrDefault(f => f.FolderID == folderId);

        public virtual IFolderInfo GetFolder(int portalId, string folderPath)
        {
            var path = Normalize(folderPath);
            return InMemorySite.Folders.ToList().FirstOrDefault(f => f.PortalID == portalId && string.Equals(f.FolderPath, path, StringComparison.OrdinalIgnoreCase));
        }

        public virtual bool FolderExists(int portalId, string folderPath) => GetFolder(portalId, folderPath) != null;

        /// <summary>Adds the folder with its parent's mapping (the default one under the root).</summary>
        public virtual IFolderInfo AddFolder(int portalId, string folderPath)
        {
            var parent = GetFolder(portalId, ParentPath(Normalize(folderPath)) ?? "");
            var mapping = (parent == null ? null : FolderMappingController.Instance.GetFolderMapping(parent.FolderMappingID))
                ?? FolderMappingController.Instance.GetDefaultFolderMapping(portalId);
            return AddFolder(mapping, folderPath);
        }

        public virtual IFolderInfo AddFolder(FolderMappingInfo folderMapping, string folderPath) => AddFolder(folderMapping, folderPath, folderPath);

        /// <summary>Creates the folder on disk and its record (missing parents too), with its parent's permissions.</summary>
        public virtual IFolderInfo AddFolder(FolderMappingInfo folderMapping, string folderPath, string mappedPath)
        {
            if (folderMapping == null)
                throw new ArgumentNullException(nameof(folderMapping));
            var path = Normalize(folderPath);
            lock (InMemorySite.Sync)
            {
                // An existing folder gives InvalidOperationException in this stub. DNN throws its
                // own FolderAlreadyExistsException.
                if (FolderExists(folderMapping.PortalID, path))
                    throw new InvalidOperationException("Folder '" + path + "' already exists.");
                var parentPath = ParentPath(path);
                var parent = parentPath == null ? null : GetFolder(folderMapping.PortalID, parentPath) ?? AddFolder(folderMapping, parentPath);
                var folder = new FolderInfo
                {
                    FolderID = InMemorySite.NextId(), PortalID = folderMapping.PortalID, FolderPath = path, MappedPath = Normalize(mappedPath),
                    ParentID = parent?.FolderID ?? -1, FolderMappingID = folderMapping.FolderMappingID
                };
                foreach (var permission in parent?.FolderPermissions ?? new FolderPermissionCollection())
                    folder.FolderPermissions.Add(new FolderPermissionInfo(permission) { FolderID = folder.FolderID, RoleID = permission.RoleID, RoleName = permission.RoleName, UserID = permission.UserID, AllowAccess = permission.AllowAccess });
                Directory.CreateDirectory(folder.PhysicalPath);
                InMemorySite.Folders.Add(folder);
                return folder;
            }
        }

        /// <summary>Moves the folder (with its subfolders and files) into the destination folder.</summary>
        public virtual IFolderInfo MoveFolder(IFolderInfo folder, IFolderInfo destinationFolder)
        {
            if (folder == null || destinationFolder == null)
                throw new ArgumentNullException(folder == null ? nameof(folder) : nameof(destinationFolder));
            var newPath = destinationFolder.FolderPath + folder.FolderName + "/";
            if (newPath.StartsWith(folder.FolderPath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("A folder cannot be moved into itself.");
            Relocate(folder, newPath, destinationFolder.FolderID);
            return folder;
        }

        public virtual void RenameFolder(IFolderInfo folder, string newFolderName)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));
            if (string.IsNullOrWhiteSpace(newFolderName) || newFolderName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || folder.FolderPath.Length == 0)
                throw new ArgumentException("Invalid folder name '" + newFolderName + "'.", nameof(newFolderName));
            Relocate(folder, ParentPath(folder.FolderPath) + newFolderName + "/", folder.ParentID);
        }

        private void Relocate(IFolderInfo folder, string newPath, int parentId)
        {
            lock (InMemorySite.Sync)
            {
                if (FolderExists(folder.PortalID, newPath))
                    throw new InvalidOperationException("Folder '" + newPath + "' already exists.");
                var oldPath = folder.FolderPath;
                var oldPhysical = folder.PhysicalPath;
                var newPhysical = Path.Combine(HomeMapPath(folder.PortalID), newPath.Replace('/', Path.DirectorySeparatorChar));
                if (Directory.Exists(oldPhysical))
                    Directory.Move(oldPhysical.TrimEnd(Path.DirectorySeparatorChar), newPhysical.TrimEnd(Path.DirectorySeparatorChar));
                foreach (var sub in InMemorySite.Folders.Where(f => f.PortalID == folder.PortalID && f.FolderPath.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase)).ToList())
                    sub.FolderPath = newPath + sub.FolderPath.Substring(oldPath.Length);
                foreach (var file in InMemorySite.Files.Where(f => f.PortalId == folder.PortalID && f.Folder.StartsWith(oldPath, StringComparison.OrdinalIgnoreCase)))
                    file.Folder = newPath + file.Folder.Substring(oldPath.Length);
                folder.FolderPath = newPath;
                folder.ParentID = parentId;
            }
        }

        public virtual IEnumerable<IFolderInfo> GetFolders(IFolderInfo parentFolder) =>
            InMemorySite.Folders.ToList().Where(f => f.ParentID == parentFolder.FolderID);

        /// <summary>Stores the folder's mapping, parent and permissions as its record's.</summary>
        public virtual IFolderInfo UpdateFolder(IFolderInfo folder)
        {
            var stored = (FolderInfo)GetFolder(folder.FolderID) ?? throw new ArgumentException("No folder " + folder.FolderID + ".", nameof(folder));
            stored.FolderMappingID = folder.FolderMappingID;
            stored.ParentID = folder.ParentID;
            stored.FolderPermissions = new FolderPermissionCollection(folder.FolderPermissions);
            return stored;
        }

        /// <summary>Removes the record of a folder that holds no recorded files or folders; its directory goes when empty.</summary>
        public virtual void DeleteFolder(IFolderInfo folder)
        {
            lock (InMemorySite.Sync)
            {
                if (GetFolders(folder).Any() || GetFiles(folder).Any())
                    throw new InvalidOperationException("Folder '" + folder.FolderPath + "' is not empty.");
                if (Directory.Exists(folder.PhysicalPath) && !Directory.EnumerateFileSystemEntries(folder.PhysicalPath).Any())
                    Directory.Delete(folder.PhysicalPath);
                InMemorySite.Folders.RemoveAll(f => f.FolderID == folder.FolderID);
            }
        }

        public virtual IEnumerable<IFileInfo> GetFiles(IFolderInfo folder) => InMemorySite.Files.ToList().Where(f => f.FolderId == folder.FolderID);

        /// <summary>
        /// Brings the records in line with the disk under the folder: records for new directories (when recursive) and
        /// files (when syncing files), none for what is gone. Returns how many records were added or removed.
        /// </summary>
        public virtual int Synchronize(int portalId, string relativePath, bool isRecursive, bool syncFiles)
        {
            lock (InMemorySite.Sync)
            {
                var folder = GetFolder(portalId, relativePath);
                var changes = 0;
                if (folder == null)
                {
                    if (!Directory.Exists(Path.Combine(HomeMapPath(portalId), Normalize(relativePath).Replace('/', Path.DirectorySeparatorChar))))
                        return 0;
                    folder = AddFolder(portalId, relativePath);
                    changes++;
                }
                return changes + Synchronize(folder, isRecursive, syncFiles);
            }
        }

        private int Synchronize(IFolderInfo folder, bool isRecursive, bool syncFiles)
        {
            var changes = 0;
            var directory = new DirectoryInfo(folder.PhysicalPath);
            if (syncFiles && FolderMappingController.Instance.GetFolderMapping(folder.FolderMappingID)?.InDatabase != true)
            {
                var onDisk = directory.Exists ? directory.GetFiles() : new System.IO.FileInfo[0];
                foreach (var file in onDisk.Where(d => !FileManager.Instance.FileExists(folder, d.Name)))
                {
                    InMemorySite.Files.Add(new FileInfo { FileId = InMemorySite.NextId(), PortalId = folder.PortalID, FileName = file.Name, FolderId = folder.FolderID, Folder = folder.FolderPath, Size = file.Length, LastModificationTime = file.LastWriteTime });
                    changes++;
                }
                changes += InMemorySite.Files.RemoveAll(f => f.FolderId == folder.FolderID && !onDisk.Any(d => string.Equals(d.Name, f.FileName, StringComparison.OrdinalIgnoreCase)));
            }
            if (!isRecursive)
                return changes;
            var subDirectories = directory.Exists ? directory.GetDirectories() : new DirectoryInfo[0];
            foreach (var sub in GetFolders(folder).Where(f => !subDirectories.Any(d => string.Equals(d.Name, f.FolderName, StringComparison.OrdinalIgnoreCase))).ToList())
                changes += Forget(sub);
            foreach (var sub in subDirectories)
            {
                var subFolder = GetFolder(folder.PortalID, folder.FolderPath + sub.Name);
                if (subFolder == null)
                {
                    subFolder = AddFolder(FolderMappingController.Instance.GetFolderMapping(folder.FolderMappingID), folder.FolderPath + sub.Name);
                    changes++;
                }
                changes += Synchronize(subFolder, true, syncFiles);
            }
            return changes;
        }

        private int Forget(IFolderInfo folder)
        {
            var changes = GetFolders(folder).ToList().Sum(Forget);
            changes += InMemorySite.Files.RemoveAll(f => f.FolderId == folder.FolderID);
            return changes + InMemorySite.Folders.RemoveAll(f => f.FolderID == folder.FolderID);
        }
    }
}
