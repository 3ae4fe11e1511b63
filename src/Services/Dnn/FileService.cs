/*
 * Resolves DNN file records from many kinds of identifier (numeric ids, portal-relative paths,
 * http URLs, LinkClick tickets and physical paths), writes uploaded streams into folders, deletes
 * files and picks names for duplicates. Identifiers pass through GetPortalMappedFilePath, which
 * strips home-directory prefixes and URL parts down to a home-relative path. GetFolderFromFilePath
 * then splits off the file name and looks up the folder record, and the file manager finds the
 * file in that folder. Missing portal settings or portal id -1 select the host folder instead of a
 * portal home. Rename strategies live in a dictionary keyed by RenamingMethod and are chosen by
 * RenameFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using SelteRo.Common;
using SelteRo.Common2.Services.Dnn.Rename;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.ComponentModel;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;
using PlantAnApp.Exceptions;
using PlantAnApp.Lib.Helpers.IO;

namespace SelteRo.Common2.Services.Dnn {
    /// <summary>
    /// Extends FileManager, yet every lookup goes through the shared ComponentBase file and folder
    /// manager instances rather than through this object.
    /// </summary>
    public class FileService : FileManager, IFileService {
        /// <summary>
        /// Unlike GetFile, numeric ids are not tried, and an unresolved folder throws instead of
        /// returning null.
        /// </summary>
        public IFileInfo GetFile2(string filePath, IPortalSettings portalSettings) {
            // Only spaces are trimmed, so tabs or line breaks around the path stay part of it.
            filePath = filePath.Trim(' ');

            int portalId;
            string homeDirectory, homeDirectoryMapPath;

            // Missing settings and portal id -1 both fall back to the host path and host map path,
            // the same rule GetFile applies.
            if (portalSettings == null || portalSettings.PortalId == -1) {
                portalId = -1;
                homeDirectory = Globals.HostPath;
                homeDirectoryMapPath = Globals.HostMapPath;
            } else {
                portalId = portalSettings.PortalId;
                homeDirectory = portalSettings.HomeDirectory;
                homeDirectoryMapPath = portalSettings.HomeDirectoryMapPath;
            }
            var pathInfo = GetPortalMappedFilePath(filePath, portalId, homeDirectory, homeDirectoryMapPath);
            if (pathInfo.Contains(homeDirectory)) {
                throw new Exception("File is not on the current portal");
            }


            // dbFilePath receives the URL-decoded name, so "my%20doc.pdf" is looked up first as
            // given and then as "my doc.pdf".
            var folder = GetFolderFromFilePath(pathInfo, portalId, out string dbFilePath);
            if (folder == null) {
                throw new Exception("File is not on the current portal");
            }

            return ComponentBase<IFileManager, FileManager>.Instance.GetFile(folder, Path.GetFileName(filePath)) ??
                ComponentBase<IFileManager, FileManager>.Instance.GetFile(folder, dbFilePath);
        }

        /// <summary>Retrieves an IFileInfo from the db abstraction regardless of physical storage type</summary>
        public IFileInfo GetFile(string identifier, IPortalSettings portalSettings) {
            // Both branches delegate to the private overload, which takes the home paths
            // separately so deletion can reuse it.
            if (portalSettings == null || portalSettings.PortalId == -1) {
                return GetFile(
                    identifier,
                    -1,
                    Globals.HostPath,
                    Globals.HostMapPath);
            } else {
                return GetFile(
                    identifier,
                    portalSettings.PortalId,
                    portalSettings.HomeDirectory,
                    portalSettings.HomeDirectoryMapPath);
            }
        }

        /// <summary>Retrieves an IFileInfo from the db abstraction regardless of physical storage type</summary>
        private IFileInfo GetFile(string identifier, int portalID, string homeDirectory = null, string homeDirectoryMapPath = null) {
            // 1. If ID, return file based on id
            if (int.TryParse(identifier, out int fileId)) {
                // A numeric identifier such as "42" is tried as a file id first; if no file has
                // that id, the same string is still resolved as a path, so a file named "42" in
                // the root folder can be found.
                var file = ComponentBase<IFileManager, FileManager>.Instance.GetFile(fileId);
                if (file != null) {
                    return file;
                }
            }

            string fileName;
            IFolderInfo folder;

            // 2. If relative path, try extracting from real path
            if (!string.IsNullOrEmpty(homeDirectory)) {
                // With a home directory, the identifier is first reduced to a home-relative path;
                // without one, it goes straight to GetFolderFromFilePath, where only a physical
                // map-path prefix is removed.
                var pathInfo = GetPortalMappedFilePath(
                    identifier,
                    portalID,
                    homeDirectory,
                    homeDirectoryMapPath);

                folder = GetFolderFromFilePath(pathInfo, portalID, out fileName);


                // 3. Look based on absolute path
            } else {
                folder = GetFolderFromFilePath(identifier, portalID, out fileName);
            }

            // The name is URL-decoded on the way, so a name with a "+" is also tried as given.
            if (folder != null) {
                return ComponentBase<IFileManager, FileManager>.Instance.GetFile(folder, fileName) ??
                    ComponentBase<IFileManager, FileManager>.Instance.GetFile(folder, Path.GetFileName(identifier));
            }

            // Null means no folder matched; DeleteFile reads it as not found and moves on to the
            // physical path.
            return null;
        }

        /// <summary>
        /// Splits a path into folder and name: "Images/Logos/a.png" on portal 0 gives fileName
        /// "a.png" and the folder "Images/Logos" of portal 0.
        /// </summary>
        public IFolderInfo GetFolderFromFilePath(string filePath, int portalId, out string fileName) {
            filePath = HttpUtility.UrlDecode(filePath);
            fileName = Path.GetFileName(filePath);
            // LastIndexOf finds the name at the end of the path, so a folder earlier in the path
            // containing the same text is kept whole.
            var relativeFolderPath = filePath.Substring(0, filePath.LastIndexOf(fileName)).TrimEnd('/', '\\');
            var portal = ServiceLocator<IPortalController, PortalController>.Instance.GetPortal(portalId);
            // Host files (portal -1) have no portal: their home is the host folder.
            var homeDirectoryMapPath = portal?.HomeDirectoryMapPath ?? Globals.HostMapPath;
            // The map-path prefix is compared case-insensitively, so a physical path with
            // different drive-letter or folder casing is still made relative.
            if (relativeFolderPath.StartsWith(homeDirectoryMapPath, StringComparison.OrdinalIgnoreCase)) {
                relativeFolderPath = relativeFolderPath.Substring(homeDirectoryMapPath.Length);
            }
            // Separators left at the start after the prefix is removed are dropped, so the folder
            // manager gets "Images/Logos" rather than "\Images/Logos".
            relativeFolderPath = relativeFolderPath.TrimStart('/', '\\');

            return ComponentBase<IFolderManager, FolderManager>.Instance.GetFolder(portalId, relativeFolderPath);
        }

        /// <summary>Returns the portal-valid mapped path to a file</summary>
        public string GetPortalMappedFilePath(string filePath, int portalID, string homeDirectory, string homeDirectoryMapPath = null) {
            // .Net Framework Bug: If the file path starts with "/" the IsPathRooted try to find the file on root of HD. 
            // If not, it tries to find the file in the root directory of the web site, this means HD path is ignored.
            if (filePath.StartsWith("/")) {

                // If Is HD Path - Remove the home directory for avoid problems in the IsPathRooted test
                if (filePath.StartsWith(homeDirectory)) {
                    filePath = filePath.Substring(homeDirectory.Length);
                } else {
                    // Remove the slash for avoid problems in the IsPathRooted test
                    filePath = filePath.Trim('/');
                }
            }
            // hd is the home directory without its slashes, so a path written without the leading
            // slash is matched too.
            var hd = homeDirectory.Trim('/');
            if (filePath.StartsWith(hd)) {
                filePath = filePath.Substring(hd.Length);
                filePath = filePath.Trim('/');
            }

            Uri uri;
            if (Uri.TryCreate(filePath, UriKind.Absolute, out uri)) {
                if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
                    // If its a http url, try to remove the home directory 
                    if (filePath.IndexOf(homeDirectory) != -1) {
                        filePath = filePath.Substring(filePath.IndexOf(homeDirectory)).Substring(homeDirectory.Length);
                    }
                }
            }

            // A LinkClick URL carries the file id encrypted in its fileticket parameter; the id is
            // decrypted with the portal GUID and replaced by that file's RelativePath.
            if (filePath.Contains("LinkClick")) {
                // 11 is the length of "fileticket=", so the substring starts at the ticket value,
                // which runs up to the next "&" if any.
                filePath = filePath.Substring(filePath.IndexOf("fileticket") + 11);
                string encryptedValue = filePath.Contains("&") ? filePath.Substring(0, filePath.IndexOf("&")) : filePath;
                PortalSettings currentPortalSettings = new PortalSettings(portalID);
                string strFileId = UrlUtils.DecryptParameter(encryptedValue, currentPortalSettings.GUID.ToString());
                // A ticket of a deleted file leaves no path, so the file is reported missing.
                filePath = ComponentBase<IFileManager, FileManager>.Instance.GetFile(Convert.ToInt32(strFileId))?.RelativePath ?? "";
            }

            // The slash replacement lets a path written with forward slashes still match a map
            // path written with backslashes; the file must also exist on disk.
            if (!string.IsNullOrEmpty(homeDirectoryMapPath) && File.Exists(filePath) && filePath.Replace('/', '\\').Contains(homeDirectoryMapPath)) {
                // If its get a file with the physical path, remove the path and replace for '/'.
                filePath = filePath.Substring(homeDirectoryMapPath.Length);
                filePath = filePath.Replace('\\', '/');
            }

            // The final trim means the home directory itself, or a ticket of a missing file, comes
            // back as an empty string.
            return filePath.Trim('/');
        }

        /// <summary>
        /// duplicates defaults to "Rename" and is compared case-sensitively. With "Rename", a taken
        /// name gets a 32-digit hex GUID before the extension, as "a.png" to "a" plus 32 hex digits
        /// plus ".png"; any other value passes the original name to AddFile.
        /// </summary>
        public IFileInfo WriteFile(
            IPortalSettings portalSettings,
            string filename,
            string folderPathOrId,
            string duplicates,
            Stream stream) {

            var folder = GetDnnFolder(portalSettings, folderPathOrId);
            if (folder == null) {
                throw new Exception("Folder " + folderPathOrId + " could not be found");
            }

            // The name is checked after the folder, so a missing folder is reported before an
            // invalid name.
            if (!SerializationUtils.IsValidFilename(filename)) {
                throw new Exception("Invalid file name.");
            }

            duplicates = !string.IsNullOrEmpty(duplicates) ? duplicates : "Rename";
            var fileManager = ComponentBase<IFileManager, FileManager>.Instance;
            if (fileManager.FileExists(folder, filename) && duplicates == "Rename") {
                var extension = Path.GetExtension(filename);
                filename = Path.GetFileNameWithoutExtension(filename) + Guid.NewGuid().ToString("N") + extension;
            }

            return fileManager.AddFile(folder, filename, stream);
        }

        /// <summary>
        /// "Images", "/Images" and "Images/" all become "Images/", while "" and "/" become "", the
        /// root folder path.
        /// </summary>
        private IFolderInfo GetDnnFolder(IPortalSettings portal, string folderPathOrId) {
            folderPathOrId = HttpUtility.UrlDecode(folderPathOrId);

            var folderManagerInstance = ComponentBase<IFolderManager, FolderManager>.Instance;

            // The path comes first, so a folder named as a number ("2024") is found by its path; a
            // number that is no folder's path is then read as the id of a folder of this portal.
            var folderPath = folderPathOrId.Trim('/') + "/";
            if (folderPath == "/") {
                folderPath = "";
            }
            var folderByPath = folderManagerInstance.GetFolder(portal.PortalId, folderPath);

            if (folderByPath == null && int.TryParse(folderPathOrId, out int folderId)) {
                var folderById = folderManagerInstance.GetFolder(folderId);
                // The portal check keeps an id from selecting another portal's folder; such an id
                // yields the null path result instead.
                if (folderById != null && folderById.PortalID == portal.PortalId) {
                    return folderById;
                }
            }

            return folderByPath;
        }

        /// <summary>
        /// A path starting with "/" counts as rooted and is returned unchanged without checking the
        /// portal; others are joined to the portal's physical home directory.
        /// </summary>
        public string GetAbsolutePath(string filePath, IPortalSettings currentPortal = null) {
            if (currentPortal == null) {
                currentPortal = ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentSettings();
            }

            if (currentPortal == null) {
                throw new InternalException("Cannot retrieve current PortalSettings.");
            }

            if (Path.IsPathRooted(filePath)) {
                // Absolute file paths will be returned right away
                return filePath;
            }

            // Treat file path as relative to the current portal
            return Path.Combine(currentPortal.HomeDirectoryMapPath, filePath);
        }

        /// <summary>
        /// portalSettings must not be null, since its PortalId is read directly. Returns true only
        /// when a record or a physical file was actually deleted.
        /// </summary>
        public bool DeleteFile(string identifier, IPortalSettings portalSettings) {
            // Try by identifier first
            if (DeleteFile(identifier, portalSettings.PortalId, portalSettings.HomeDirectory, portalSettings.HomeDirectoryMapPath)) {
                return true;
            }

            // Then by absolute path
            var absoluteFilePath = GetAbsolutePath(identifier, portalSettings);

            // Whatever the absolute path, ensure it belong to the Portal
            if (!FileUtils.IsPathInDirectory(absoluteFilePath, portalSettings.HomeDirectoryMapPath)) {
                return false;
            }

            // Explicitly reject folders
            if (Directory.Exists(absoluteFilePath)) {
                return false;
            }

            // Try to delete the file
            if (File.Exists(absoluteFilePath)) {
                // Only the file on disk is removed here; this branch is reached after the record
                // lookup found no file of this portal.
                File.Delete(absoluteFilePath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The PortalId check stops an id or path that resolves to another portal's file from being
        /// deleted through this portal.
        /// </summary>
        private bool DeleteFile(string identifier, int portalID, string homeDirectory = null, string homeDirectoryMapPath = null) {
            var file = GetFile(identifier, portalID, homeDirectory, homeDirectoryMapPath);
            if (file != null && file.PortalId == portalID) {
                ComponentBase<IFileManager, FileManager>.Instance.DeleteFile(file);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each entry returns the name to use for opts.FileName in opts.ParentFolder; a method
        /// without an entry is left to RenameFile, which returns the name unchanged.
        /// </summary>
        private Dictionary<RenamingMethod, Func<RenameOptions, string>> renameFunctions = new Dictionary<RenamingMethod, Func<RenameOptions, string>>() {
            {
                RenamingMethod.Overwrite,
                opts => opts.FileName},

            {
                RenamingMethod.PatternRename,
                opts => Path.GetFileNameWithoutExtension(opts.FileName) + opts.Pattern + Path.GetExtension(opts.FileName)},

            {
                RenamingMethod.WindowsRename,
                opts => {
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(opts.FileName);
                    var fileExtension = Path.GetExtension(opts.FileName);
                    // For "a.png" this matches "a.png" itself (number 0) and numbered copies such
                    // as "a (3).png" (number 3), but not "ab.png".
                    var duplicateFileMatch = new Regex("^" + Regex.Escape(fileNameWithoutExtension) + @"( \((\d+)\))?" + Regex.Escape(fileExtension) + "$");

                    // fileCount is the highest number among matching files, or -1 when none match;
                    // files "a.png" and "a (3).png" give 3, so the result is "a (4).png".
                    var fileCount =
                        (from file in ComponentBase<IFolderManager, FolderManager>.Instance.GetFiles(opts.ParentFolder)
                         let match = duplicateFileMatch.Match(file.FileName)
                         where match.Success
                         select match)
                        .DefaultIfEmpty(Match.Empty)
                        .Max(match => match == Match.Empty ? -1 : string.IsNullOrWhiteSpace(match.Groups[2].Value) ? 0 : int.Parse(match.Groups[2].Value));

                    // No matching file means the name is free, so it is returned as given.
                    if (fileCount < 0) {
                        return opts.FileName;
                    }

                    return fileNameWithoutExtension + " (" + (fileCount + 1) + ")" + fileExtension;
                }
            },

            {
                RenamingMethod.DateTimeRename,
                opts => {
                    // Renaming happens only when a file of the same name exists in the folder;
                    // otherwise the name is kept.
                    IFileInfo duplicateFile = ComponentBase<IFileManager, FileManager>.Instance.GetFile(opts.ParentFolder, opts.FileName);
                    if (duplicateFile == null) {
                        // If it's not duplicated, quit now
                        return opts.FileName;
                    }

                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(opts.FileName);
                    var fileExtension = Path.GetExtension(opts.FileName);
                    // "a.png" becomes "a-", an eight-digit local date, a dash, eight time digits
                    // and ".png".
                    return fileNameWithoutExtension + "-" + DateTime.Now.ToString("yyyyMMdd-hhmmssff") + fileExtension;
                }
            }
        };

        /// <summary>
        /// Dispatches on opts.RenameMethod through renameFunctions; an unknown method returns
        /// opts.FileName unchanged.
        /// </summary>
        public string RenameFile(RenameOptions opts) {
            if (!renameFunctions.ContainsKey(opts.RenameMethod)) {
                return opts.FileName;
            }

            return renameFunctions[opts.RenameMethod].Invoke(opts);
        }
    }
}
