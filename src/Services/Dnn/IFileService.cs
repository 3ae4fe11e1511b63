using SelteRo.Common2.Services.Dnn.Rename;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Services.FileSystem;
using System.IO;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// DNN Files system
    /// </summary>
    public interface IFileService : IFileManager
    {
        /// <summary>
        /// Returns the file at the specified path, or a null reference if the file does not exist.
        /// </summary>
        /// <param name="filePath">Relative path part, eg '~/portals/0/style.css'</param>
        /// <param name="portalSettings"></param>
        /// <returns></returns>
        IFileInfo GetFile2(string filePath, IPortalSettings portalSettings);

        /// <summary>
        /// Returns the file using the corresponding identifier, or a null reference if the file does not exist.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="portalSettings"></param>
        /// <returns></returns>
        IFileInfo GetFile(string identifier, IPortalSettings portalSettings);

        /// <summary>
        /// Fetches a folder from the specified file path (file is excluded)
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="portalId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        IFolderInfo GetFolderFromFilePath(string filePath, int portalId, out string fileName);

        /// <summary>
        /// Return mapped file path from partial path
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="portalID"></param>
        /// <param name="homeDirectory"></param>
        /// <param name="homeDirectoryMapPath"></param>
        /// <returns></returns>
        string GetPortalMappedFilePath(string filePath, int portalID, string homeDirectory, string homeDirectoryMapPath = null);

        /// <summary>
        /// Creates a new file in the DNN portal FS
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="filename"></param>
        /// <param name="folderPathOrId"></param>
        /// <param name="duplicates"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        IFileInfo WriteFile(IPortalSettings portalSettings, string filename, string folderPathOrId, string duplicates, Stream stream);

        /// <summary>
        /// Gets current absolute path from which coule be the file or folder path
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="currentPortal"></param>
        /// <returns></returns>
        string GetAbsolutePath(string filePath, IPortalSettings currentPortal = null);

        /// <summary>
        /// Delete a file from DNN FS
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="portalSettings"></param>
        /// <returns></returns>
        bool DeleteFile(string identifier, IPortalSettings portalSettings);

        /// <summary>
        /// Rename a file from DNN FS
        /// </summary>
        /// <param name="opts"></param>
        /// <returns></returns>
        string RenameFile(RenameOptions opts);
    }
}
