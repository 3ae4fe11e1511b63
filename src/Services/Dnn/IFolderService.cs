using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Services.FileSystem;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Handles folders from DNN FS
    /// </summary>
    public interface IFolderService
    {
        /// <summary>
        /// Gets the folder info based on its portal id and identifier (folder id)
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        IFolderInfo GetFolder(int portalId, string identifier);

        /// <summary>
        /// Gets the folder info based on its folder id
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        IFolderInfo GetFolder(int folderId);

        /// <summary>
        /// Gets or create a new folder based on its portal id and path
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        IFolderInfo GetOrCreateFolder(int portalId, string path);

        /// <summary>
        /// Gets or create a new folder based on its portal id, path and folder mapping object
        /// </summary>
        /// <param name="folderMappingInfo"></param>
        /// <param name="portalId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        IFolderInfo GetOrCreateFolder(FolderMappingInfo folderMappingInfo, int portalId, string path);

        /// <summary>
        /// Gets the mapped folder path based on the partial path, which can convert user folder paths
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        string GetPortalMappedFolderPath(IPortalSettings portalSettings, string folderPath);

        /// <summary>
        /// Gets absolute path with File/url parameters
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="path"></param>
        /// <param name="throwExceptionIfNotInPortal"></param>
        /// <returns></returns>
        string GetAbsolutePath(IPortalSettings portalSettings, string path, bool throwExceptionIfNotInPortal);

        /// <summary>
        /// Test if the current user has permission for the supplied folder and permission key. The key is usually BROWSE(view folder), READ/WRITE/etc
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="permissionKey"></param>
        /// <param name="isSuperUser"></param>
        /// <returns></returns>
        bool HasPermission(IFolderInfo folder, string permissionKey, bool isSuperUser = false);

        /// <summary>
        /// Moves folder to a new destination. The folder will maintain it's name, and will also include the source folder's files reclusivly 
        /// (Only if destination folder does not exist. If it does exist, use alternative overrrides)
        /// </summary>
        /// <param name="folderToMove">Source folder to be moved</param>
        /// <param name="destinationFolder">Destination folder to be moved to</param>
        /// <returns></returns>
        IFolderInfo MoveFolder(IFolderInfo folderToMove, IFolderInfo destinationFolder);

        /// <summary>
        /// Create a new folder. Does not check for existance.
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="folderPath">Relative to portal</param>
        /// <returns></returns>
        IFolderInfo CreateFolder(int portalId, string folderPath);

        /// <summary>
        /// Create a new folder based on the path and the portal id. The folder will be secure (Not in portal/ folder)
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        IFolderInfo CreateSecureFolder(int portalId, string folderPath);

        /// <summary>
        /// Determin of the folder exists or not, and create it if it does not. The folder path should be relative to portal path
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        bool FolderExists(int portalId, string folderPath);

        /// <summary>
        /// Delete a folder
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="folderPath"></param>
        /// <param name="recursive"></param>
        void DeleteFolder(int portalId, string folderPath, bool recursive);

        /// <summary>
        /// Delete a folder from the DNN FS
        /// </summary>
        /// <param name="folderInfo"></param>
        /// <param name="recursive"></param>
        void DeleteFolder(IFolderInfo folderInfo, bool recursive);

        /// <summary>
        /// Rename a folder
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="folderPath"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        IFolderInfo RenameFolder(int portalId, string folderPath, string newName);

        /// <summary>
        /// Adds permission to a specific folder and list of permissions, such as "BROWSE" "READ" "WRITE" at the specified role.
        /// </summary>
        /// <param name="folderInfo"></param>
        /// <param name="roleId"></param>
        /// <param name="permissionKeys"></param>
        [System.Obsolete("Marked as obsolete mid 1.25 release, Scheduled for removal in 1.27.", true)]
        void AddFolderPermission(IFolderInfo folderInfo, int roleId, params string[] permissionKeys);

        /// <summary>
        /// Adds a set of new permissions to a folder along with keys in a dictionary in the way <RoleId, PermissionKeys>
        /// </summary>
        /// <param name="folderInfo"></param>
        /// <param name="rolePermissions"></param>
        void AddFolderPermissions(IFolderInfo folderInfo, Dictionary<int, List<string>> rolePermissions);

        /// <summary>
        /// Syncronize path from dnn fs
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        int Synchronize(int portalId);

        /// <summary>
        /// Syncronize relative path inside portal
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        int Synchronize(int portalId, string relativePath);

        /// <summary>
        /// Syncronizes FolderInfo with file system and Database
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="relativePath"> </param>
        /// <param name="isRecursive"></param>
        /// <param name="syncFiles">Should the synchronize extend to files</param>
        /// <returns></returns>
        int Synchronize(int portalId, string relativePath, bool isRecursive, bool syncFiles);

        /// <summary>
        /// Lists the folders under parentFolder.
        /// </summary>
        List<IFolderInfo> GetFolders(IFolderInfo parentFolder);

        /// <summary>
        /// Saves the changes made to folder and returns the updated info.
        /// </summary>
        IFolderInfo UpdateFolder(IFolderInfo folder);

        /// <summary>
        /// deleteUnsyncedFiles controls whether files not yet synced with the database are deleted
        /// as well; the return value tells whether the delete went through.
        /// </summary>
        bool DeleteFolder(IPortalSettings portalSettings, string path, bool recursive, bool deleteUnsyncedFiles);
    }
}
