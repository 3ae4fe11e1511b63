using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.ComponentModel;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.FileSystem;
using PlantAnApp.Exceptions;
using PlantAnApp.Lib.Helpers.IO;
using PlantAnApp.Lib.Helpers.Types.Extensions;
using FileSystemUtils = DotNetNuke.Services.FileSystem.FileSystemUtils;
using PathUtils = DotNetNuke.Common.Utilities.PathUtils;

namespace SelteRo.Common2.Services.Dnn {

    public partial class FolderService : IFolderService {
        private readonly IPortalService portalService;
        public FolderService(IPortalService portalService) {
            this.portalService = portalService;
        }

        #region Old FileSystemUtils

        public IFolderInfo GetFolder(int folderId) {
            return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(folderId);
        }

        /// <summary>
        /// Gets a folder instance that matches the given identifier. The identifier must be the relative folder path or its id.
        /// </summary>
        public IFolderInfo GetFolder(int portalId, string identifier) {            
            // Separators are normalized and leading slashes dropped because the folder manager
            // looks up relative paths with forward slashes; "\Images\Logos" is tried as
            // "Images/Logos".
            identifier = identifier.Replace("\\", "/").TrimStart('/');
            if (ComponentBase<IFolderManager, FolderManager>.Instance.FolderExists(portalId, identifier)) {
                return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, identifier);
            }

            // A path lookup comes first, so an identifier like "12" is read as a folder id only
            // when no folder has the relative path "12", and only for a folder of the same portal.
            if (int.TryParse(identifier, out int folderId))
                return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(folderId) is IFolderInfo folder && folder.PortalID == portalId ? folder : null;

            return null;
        }

        public IFolderInfo GetOrCreateFolder(int portalId, string path) {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // The trailing slash is added before lookup and create so "Docs" and "Docs/" resolve
            // to the same folder entry.
            path = EnsureTrailingSlash(path);
            // Creation runs only when neither a path nor an id lookup finds a folder.
            return GetFolder(portalId, path) ?? CreateFolder(portalId, path);
        }

        public IFolderInfo GetOrCreateFolder(FolderMappingInfo folderMappingInfo, int portalId, string path) {
            if (folderMappingInfo == null)
                throw new ArgumentNullException(nameof(folderMappingInfo));

            if (path == null)
                throw new ArgumentNullException(nameof(path));

            path = EnsureTrailingSlash(path);
            return GetFolder(portalId, path) ?? CreateFolder(folderMappingInfo, portalId, path);
        }

        /// <summary>
        /// Gets the portal mapped folder path.
        /// </summary>
        /// <param name="portalSettings">The portal settings</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>The portal mapped folder path</returns>
        public string GetPortalMappedFolderPath(IPortalSettings portalSettings, string folderPath) {
            // A leading slash may be a site-relative URL under the home directory, which is cut
            // off; any other leading slash is trimmed so the path stays relative.
            if (folderPath.StartsWith("/")) {
                if (folderPath.StartsWith(portalSettings.HomeDirectory)) {
                    folderPath = folderPath.Substring(portalSettings.HomeDirectory.Length);
                }
                else {
                    //Its not on the portal folder, just remove / to prevent erros for being relative to the system drive
                    folderPath = folderPath.Trim('/');
                }
            }

            // The home directory is also stripped without its slashes, so with a home of
            // "/Portals/0/", "Portals/0/Images" becomes "Images".
            var homeDir = portalSettings.HomeDirectory.Trim('/');
            if (folderPath.StartsWith(homeDir)) {
                folderPath = folderPath.Substring(homeDir.Length);
                folderPath = folderPath.Trim('/');
            }

            if (Uri.TryCreate(folderPath, UriKind.Absolute, out var uri)) {
                //This is an absolute path (ie. http://site/Portals/1 or \\server\share\Portals\%1)
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) {
                    if (folderPath.IndexOf(portalSettings.HomeDirectory, StringComparison.Ordinal) != -1) {
                        folderPath = folderPath.Substring(folderPath.IndexOf(portalSettings.HomeDirectory, StringComparison.Ordinal)).Substring(portalSettings.HomeDirectory.Length);
                    }
                }
            }

            // A physical path is shortened only if the directory exists on disk and contains the
            // home map path; backslashes are then turned into forward slashes.
            if (!portalSettings.HomeDirectoryMapPath.IsNullOrEmpty() && Directory.Exists(folderPath) &&
                folderPath.Contains(portalSettings.HomeDirectoryMapPath)) {
                folderPath = folderPath.Substring(portalSettings.HomeDirectoryMapPath.Length);
                folderPath = folderPath.Replace('\\', '/');
            }

            // The result never has leading or trailing slashes, and the home directory itself maps
            // to an empty string.
            folderPath = folderPath.Trim('/');
            return folderPath;
        }

        public bool HasPermission(IFolderInfo folder, string permissionKey, bool isSuperUser = false) {
            // A super user is granted the permission without any check, even when the folder is
            // null; otherwise a null folder is denied.
            bool hasPermission = isSuperUser;

            if (!hasPermission && folder != null)
                hasPermission = FolderPermissionController.HasFolderPermission(folder.FolderPermissions, permissionKey);

            return hasPermission;
        }

        /// <summary>
        /// Moves the folder to the destination one.
        /// </summary>
        /// <param name="folderToMove">The folder to move.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <returns>The new <see cref="FolderInfo"/> instance that describes the moved folder</returns>
        public IFolderInfo MoveFolder(IFolderInfo folderToMove, IFolderInfo destinationFolder) {
            // Both the source and the destination need WRITE, and both checks run before the move
            // starts.
            if (!HasPermission(folderToMove, "WRITE"))
                throw new Exception("User has no permission to move this folder");

            if (!HasPermission(destinationFolder, "WRITE"))
                throw new Exception("User has no permission to move to this folder");

            return ComponentBase<IFolderManager, FolderManager>.Instance.MoveFolder(folderToMove, destinationFolder);
        }

        /// <summary>
        /// Creates the folder on DB.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>The new <see cref="FolderInfo"/> instance</returns>
        public IFolderInfo CreateFolder(int portalId, string folderPath) {
            folderPath = folderPath.Replace("\\", "/").TrimStart('/');

            return ComponentBase<IFolderManager, FolderManager>.Instance.AddFolder(portalId, folderPath);
        }

        public IFolderInfo CreateFolder(FolderMappingInfo folderMappingInfo, int portalId, string folderPath) {
            folderPath = folderPath.Replace("\\", "/").TrimStart('/');
            // The mapped path is derived from the normalized relative path and passed to the
            // folder manager along with the explicit folder mapping.
            return ComponentBase<IFolderManager, FolderManager>.Instance.AddFolder(folderMappingInfo, folderPath, GetPortalMappedFolderPath(portalService.GetPortalSettings(portalId), folderPath));
        }
        /// <summary>
        /// Creates a new secure folder on certain storage location.
        /// </summary>
        /// <param name="portalId">The portal ID</param>
        /// <param name="folderPath">The relative folder path (ie. MyFolder1/MyFolder2/) to create</param>
        /// <returns>The new <see cref="FolderInfo"/> instance</returns>
        public IFolderInfo CreateSecureFolder(int portalId, string folderPath) {
            folderPath = FormatFolderPath(folderPath);

            // The trailing slash is dropped before searching for the last separator, so "A/B/C/"
            // gives the parent "A/B/"; a single-level path gives the parent "", which is the root.
            var pathWithoutTrailingSlash = folderPath.Substring(0, folderPath.Length - 1);
            var parentFolderPath = folderPath.Substring(0, pathWithoutTrailingSlash.LastIndexOf("/", StringComparison.Ordinal) + 1);
            // Parents are created first, recursively, so each level exists before its child is
            // added.
            if (ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, parentFolderPath) == null) {
                CreateSecureFolder(portalId, parentFolderPath);
            }

            var folderMapping = ComponentBase<IFolderMappingController, FolderMappingController>.Instance.GetFolderMapping(portalId, "Secure");
            var objFolder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, folderPath);

            if (objFolder != null) {
                // An existing folder is reused only when it already uses the Secure mapping; a
                // same-named folder with any other mapping is rejected.
                if (objFolder.FolderMappingID != folderMapping.FolderMappingID)
                    throw new Exception(string.Format("Failed to create secure folder '{0}' on portal #{1}. A folder with the same name already exists, but it is not secure.", folderPath, portalId));

                return objFolder;
            }

            return ComponentBase<IFolderManager, FolderManager>.Instance.AddFolder(folderMapping, folderPath);
        }

        public bool FolderExists(int portalId, string folderPath) {
            return ComponentBase<IFolderManager, FolderManager>.Instance.FolderExists(portalId, folderPath);
        }

        /// <summary>
        /// Synchronizes the database with the file system.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <returns>An integer number that represents the amount of synchronized items.</returns>
        public int Synchronize(int portalId) {
            return Synchronize(portalId, "", true, true);
        }

        /// <summary>
        /// Synchronizes the database with the file system according to a relative folder path provided.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <param name="relativePath">The relative folder path.</param>
        /// <returns>An integer number that represents the amount of synchronized items.</returns>
        public int Synchronize(int portalId, string relativePath) {
            return Synchronize(portalId, relativePath, true, true);
        }

        /// <summary>
        /// Synchronizes the database with the file system according to a relative folder path provided.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <param name="relativePath">The relative folder path.</param>
        /// <param name="isRecursive">A boolean value that determines whether the synchronization should be recursive.</param>
        /// <param name="syncFiles">A boolean value that determines whether the files included in the folder should be synchronized as well.</param>
        /// <returns>An integer number that represents the amount of synchronized items.</returns>
        public int Synchronize(int portalId, string relativePath, bool isRecursive, bool syncFiles) {
            relativePath = FormatFolderPath(relativePath);
            // The whole chain of parent entries must exist in the database before synchronizing; a
            // path that is not found makes this throw.
            if (!ValidateFolderPathHierarchy(portalId, relativePath)) {
                throw new Exception("The relative path provided for synchronization does not exist in the virtual file system.");
            }

            return ComponentBase<IFolderManager, FolderManager>.Instance.Synchronize(portalId, relativePath, isRecursive, syncFiles);
        }

        /// <summary>
        /// Deletes a given folder from the destination storage.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        public void DeleteFolder(int portalId, string folderPath, bool recursive) {
            // A path with no matching folder entry is silently ignored.
            IFolderInfo objFolder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, folderPath);
            if (objFolder != null) {
                DeleteFolder(objFolder, recursive);
            }
        }

        public void DeleteFolder(IFolderInfo folderInfo, bool recursive) => DeleteFolder(folderInfo, recursive, false);

        public IFolderInfo RenameFolder(int portalId, string folderPath, string newName) {
            var folder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, folderPath);
            // The folder is read again by id after renaming so the caller gets its updated path
            // and name.
            if (folder == null)
                throw new ArgumentNullException(nameof(folder), "Folder to rename not found.");

            ComponentBase<IFolderManager, FolderManager>.Instance.RenameFolder(folder, newName);
            return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(folder.FolderID);
        }

        /// <summary>
        /// Adds permission to a given folder.
        /// </summary>
        /// <param name="folderInfo">The folder info.</param>
        /// <param name="roleId">The role identifier.</param>
        /// <param name="permissionKeys">The permission keys.</param>
        public void AddFolderPermission(IFolderInfo folderInfo, int roleId, params string[] permissionKeys) {
            // Permission keys are matched case-insensitively. An unknown key raises
            // KeyNotFoundException before anything is saved.
            var permissions = PermissionController.GetPermissionsByFolder().Cast<PermissionInfo>().ToDictionary(perm => perm.PermissionKey, perm => perm, StringComparer.InvariantCultureIgnoreCase);
            foreach (var permKey in permissionKeys) {
                var perm = new FolderPermissionInfo(permissions[permKey]) {
                    FolderID = folderInfo.FolderID,
                    RoleID = roleId,
                    AllowAccess = true,
                };
                // Permissions are only added to the in-memory collection; nothing is stored until
                // the single save after the loop.
                folderInfo.FolderPermissions.Add(perm, true);
            }

            FolderPermissionController.SaveFolderPermissions(folderInfo);
        }

        public void AddFolderPermissions(IFolderInfo folderInfo, Dictionary<int, List<string>> rolePermissions) {
            // The same case-insensitive lookup is used, and here one save covers every role in the
            // dictionary.
            var permissions = PermissionController.GetPermissionsByFolder().Cast<PermissionInfo>().ToDictionary(perm => perm.PermissionKey, perm => perm, StringComparer.InvariantCultureIgnoreCase);
            foreach (var role in rolePermissions) {
                foreach (var permKey in role.Value) {
                    var perm = new FolderPermissionInfo(permissions[permKey]) {
                        FolderID = folderInfo.FolderID,
                        RoleID = role.Key,
                        AllowAccess = true,
                    };
                    folderInfo.FolderPermissions.Add(perm, true);
                }
            }

            FolderPermissionController.SaveFolderPermissions(folderInfo);
        }

        /// <summary>
        /// Gets folders from the give parent folder.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <returns>List of FolderInfo objects.</returns>
        public List<IFolderInfo> GetFolders(IFolderInfo parentFolder) {
            return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolders(parentFolder).ToList();
        }

        /// <summary>
        /// Updates the given folder entry on the database.
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <returns>The updated folder</returns>
        public IFolderInfo UpdateFolder(IFolderInfo folder) {
            return ComponentBase<IFolderManager, FolderManager>.Instance.UpdateFolder(folder);
        }


        #endregion

        public bool DeleteFolder(IPortalSettings portalSettings, string path, bool recursive, bool deleteUnsyncedFiles) {
            if (portalSettings == null)
                throw new ArgumentNullException(nameof(portalSettings));

            // The database-tracked delete is tried first; a direct disk delete is used only when
            // no folder entry matches.
            if (DeleteFolderInternal(portalSettings, path, recursive, deleteUnsyncedFiles))
                return true;

            // Fall back to file system
            var absolutePath = GetAbsolutePath(portalSettings, GetPortalMappedFolderPath(portalSettings, path), false);
            // The disk fallback never deletes anything outside the portal home map path, and
            // returns false instead.
            if (!FileUtils.IsPathInDirectory(absolutePath, portalSettings.HomeDirectoryMapPath))
                return false;

            Directory.Delete(absolutePath, recursive);
            return true;
        }

        private bool DeleteFolderInternal(IPortalSettings portalSettings, string identifier, bool recursive, bool deleteUnsyncedFiles) {
            IFolderInfo folderInfo = null;

            // Looked up as GetFolder does: a path of the portal first; a numeric one that finds
            // nothing is then read as the id of a folder of the same portal.
            var folderPath = GetPortalMappedFolderPath(portalSettings, identifier);
            folderInfo = GetFolder(portalSettings.PortalId, folderPath);

            if (folderInfo == null)
                return false;

            return DeleteFolder(folderInfo, recursive, deleteUnsyncedFiles);
        }

        /// <summary>
        /// Deletes the folder from DB and File System
        /// </summary>
        /// <param name="folderInfo"> The folder object to delete.</param>
        /// <param name="recursive"> A boolean value that determines whether the deletion should be recursive.</param>
        private bool DeleteFolder(IFolderInfo folderInfo, bool recursive, bool deleteUnsyncedFiles) {
            if (folderInfo == null)
                return false;

            // Children are removed before the parent entry: subfolders with database entries
            // recurse, and files with entries go through the file manager.
            if (recursive) {
                var directoryInfo = new DirectoryInfo(folderInfo.PhysicalPath);

                // Subdirectories with no database entry are skipped, so they can stay on disk.
                foreach (var subInfo in directoryInfo.GetDirectories()) {
                    var subFolder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(folderInfo.PortalID, Path.Combine(folderInfo.FolderPath, subInfo.Name));
                    if (subFolder != null)
                        DeleteFolder(subFolder, recursive, deleteUnsyncedFiles);
                }

                foreach (var subInfo in directoryInfo.GetFiles()) {
                    var file = ComponentBase<IFileManager, FileManager>.Instance.GetFile(folderInfo, subInfo.Name);

                    // A file with no database entry is removed from disk only when
                    // deleteUnsyncedFiles is set.
                    if (file != null)
                        ComponentBase<IFileManager, FileManager>.Instance.DeleteFile(file);
                    else if (deleteUnsyncedFiles)
                        subInfo.Delete();
                }
            }

            ComponentBase<IFolderManager, FolderManager>.Instance.DeleteFolder(folderInfo);
            return true;
        }

        public string GetAbsolutePath(IPortalSettings portalSettings, string path, bool throwExceptionIfNotInPortal) {
            // A null portalSettings falls back to the current portal's settings.
            portalSettings = portalSettings ?? ServiceLocator<DotNetNuke.Entities.Portals.IPortalController, DotNetNuke.Entities.Portals.PortalController>.Instance.GetCurrentSettings();
            if (portalSettings == null)
                throw new InternalException("Cannot retrieve current PortalSettings.");

            if (throwExceptionIfNotInPortal) {
                // Only rooted paths are checked; a relative path is always combined under the home
                // map path.
                if (Path.IsPathRooted(path) && !FileUtils.IsPathInDirectory(path, portalSettings.HomeDirectoryMapPath))
                    throw new InternalException("Path must be inside current portal");
            }

            // If the path is rooted, Path.Combine returns it unchanged instead of placing it under
            // the home directory.
            return Path.Combine(portalSettings.HomeDirectoryMapPath, path);
        }

        private string FormatFolderPath(string folderPath) {
            return ComponentBase<IPathUtils, PathUtils>.Instance.FormatFolderPath(folderPath);
        }

        private string EnsureTrailingSlash(string path) {
            if (!path.EndsWith("\\") && !path.EndsWith("/"))
                path += "/";

            return path;
        }

        /// <summary>
        /// Validates a provided relative path according to the current folder id hierarchy.
        /// </summary>
        /// <param name="portalId">The portal identifier.</param>
        /// <param name="relativePath">The relative path.</param>
        /// <returns>A boolean value that determines whether the validation passed successfully.</returns>
        private bool ValidateFolderPathHierarchy(int portalId, string relativePath) {
            bool retValue;

            var folder = ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, relativePath);

            if (folder == null) {
                // The folder info related to the path must be found only when it is not the root folder (it is null then)
                // For security / consistency purposes, we call this method recursively validating the DB folder hierarchy.
                if (relativePath.IndexOf("/", StringComparison.Ordinal) == relativePath.LastIndexOf("/", StringComparison.Ordinal))
                    return false;

                // The search starts before the trailing slash, so "A/B/" gives the parent "A/".
                // The parent is checked only for its exceptions, and the result is still false.
                var parentPath = relativePath.Substring(0, relativePath.LastIndexOf("/", relativePath.Length - 2, StringComparison.Ordinal) + 1);
                try {
                    ValidateFolderPathHierarchy(portalId, parentPath);
                    retValue = false;
                }
                catch (Exception ex) {
                    throw new Exception("Detected an invalid parent folder for the provided path '" + relativePath + "'.", ex);
                }
            }
            else {
                // The root entry has an empty FolderPath and ends the recursion.
                if (string.IsNullOrEmpty(folder.FolderPath)) {
                    // If it's a root, it's either a valid folder or it is not found.
                    return true;
                }

                // Any entry below the root needs an existing parent entry; one with ParentID below
                // 1 counts as broken.
                var parentFolder = folder.ParentID < 1 ? null : ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(folder.ParentID);
                if (parentFolder == null)
                    throw new Exception($"Invalid database folder entry #{folder.FolderID} with path '{folder.FolderPath}'. There is no parent folder assigned.");

                // This is a recursive call that will verify whether the parent folder is also valid. 
                try {
                    // Each level wraps the inner exception, so the innermost one names the failing
                    // entry.
                    if (!ValidateFolderPathHierarchy(portalId, parentFolder.FolderPath))
                        throw new Exception(
                            $"Unexpected result when evaluating parent folder #{parentFolder.FolderID} with path '{folder.FolderPath}'. Expected an entry to be found in the recursive call.");
                    retValue = true;
                }
                catch (Exception ex) {
                    throw new Exception($"One of the parent folders of entry #{folder.FolderID} is invalid. See inner most exception for details.", ex);
                }
            }

            return retValue;
        }
    }
}
