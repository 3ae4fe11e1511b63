/*
 * Lists log files from the DNN logs folder, its SelteRo subfolders and the data provider folder.
 * It also opens a chosen log file for reading and pages DNN event log entries into DnnLogItem
 * records. GetLogList records each file's path relative to the logs folder, and GetLogFileStream
 * takes such a path back and resolves it inside that folder before opening. Event log paging goes
 * through the inherited LogController, with log type names, CSS classes and HTML property text
 * filled in per entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using SelteRo.Common2.Model.DnnLogging;
using DotNetNuke.Collections;
using DotNetNuke.Data;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Cache;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Log.EventLog;
using PlantAnApp.Lib.Helpers.IO;
using SelteRo.Common2.Services.IO;

namespace SelteRo.Common2.Services.Dnn
{
    public class DnnLogService : LogController, IDnnLogService
    {
        private readonly IGlobalsService globalsService;
        private readonly IOService ioService;
        /// <summary>
        /// Caps each folder listing; the newest files by last write time are the ones kept.
        /// </summary>
        private readonly int maxLogFilesFromFolder = 10;

        public DnnLogService(IGlobalsService globalsService, IOService ioService)
        {
            this.globalsService = globalsService;
            this.ioService = ioService;
        }

        public List<LogFile> GetHostLogFilesList()
        {
            var logPath = globalsService.ApplicationMapPath + "\\portals\\_default\\logs";

            // Files matching *.resources in the logs folder are labelled Root, and the newest ten
            // are returned.
            var logFiles = GetLogList(logPath, "*.resources", "Root");

            return logFiles.OrderByDescending(l => l.LastWriteTimeUtc).Take(maxLogFilesFromFolder).ToList();
        }

        public List<LogFile> GetSelteRoLogFilesList()
        {
            var logPath = globalsService.ApplicationMapPath + "\\portals\\_default\\logs\\SelteRo";

            // Each SelteRo subfolder contributes its own newest ten *.log.resources files,
            // labelled with the folder name. The result can therefore hold ten per folder and is
            // grouped by folder, not sorted overall.
            var logFolders = ioService.GetFolders(logPath);
            var list = new List<LogFile>();

            foreach (var folder in logFolders)
            {
                var folderName = ioService.GetFileName(folder);
                var last10 = GetLogList(folder, "*.log.resources", folderName)
                    .OrderByDescending(l => l.LastWriteTimeUtc)
                    .Take(maxLogFilesFromFolder);
                
                list.AddRange(last10);
            }

            return list;
        }

        public List<LogFile> GetUpgradeLogList()
        {
            // Upgrade logs come from the data provider's folder, outside the logs folder. FilePath
            // is therefore left empty, the entries are labelled Upgrade, and every match is listed
            // without a cap.
            var logPath = DataProvider.Instance().GetProviderPath();
            var fileSizeFormatProvider = new FileSizeFormatProvider();

            var result = new List<LogFile>();


            foreach (var file in ioService.EnumerateFiles(logPath, "*.log.resources"))
            {
                result.Add(new LogFile
                {
                    Name = file.Name,
                    LastWriteTimeUtc = file.LastWriteTimeUtc,
                    Size = string.Format(fileSizeFormatProvider, "{0:fs}", file.Length),
                    FolderName = "Upgrade",
                    FilePath = ""
                });
            }

            return result;
        }

        public override Dictionary<string, LogTypeInfo> GetLogTypeInfoDictionary()
        {
            return base.GetLogTypeInfoDictionary();
        }

        public List<DnnLogItem> GetLogItems(string logType, int pageSize, int pageIndex, int portalId, out int totalRecords)
        {
            // totalRecords is set before being passed by ref to GetLogs. A logType of "*" becomes
            // an empty filter string. Creation dates use the round-trip "o" format with the
            // invariant culture.
            totalRecords = 0;

            return GetLogs(portalId, logType == "*" ? string.Empty : logType, pageSize, pageIndex, ref totalRecords)
                .Cast<DotNetNuke.Abstractions.Logging.ILogInfo>()
                .Select(v => new DnnLogItem(
                    v.LogGuid,
                    v.LogFileId,
                    GetLogType(v.LogTypeKey).LogTypeCssClass, 
                    GetLogType(v.LogTypeKey).LogTypeFriendlyName, 
                    v.LogUserName, 
                    v.LogPortalName, 
                    v.LogCreateDate.ToString("o", CultureInfo.InvariantCulture),
                    v.LogProperties.Summary,
                    GetPropertiesText(v)))
                .ToList();
        }

        /// <summary>
        /// The relative path is checked by GetHostLogFilePath before opening. The returned
        /// read-only stream belongs to the caller, who must dispose it.
        /// </summary>
        public FileStream GetLogFileStream(string filePath)
        {
            return File.OpenRead(GetHostLogFilePath(filePath));
        }

        #region Private

        private List<LogFile> GetLogList(string logPath, string searchPattern, string folderName = "Root")
        {
            var fileSizeFormatProvider = new FileSizeFormatProvider();
            var list = new List<LogFile>();

            var basePath = ioService.CombinePaths(new[] { globalsService.ApplicationMapPath, "portals\\_default\\logs" });
            // logPath must start with the logs base path; the remainder becomes the relative
            // prefix stored in FilePath. For "...\\logs\\SelteRo\\X", trimPath is "SelteRo\\X".
            var trimPath = logPath.Substring(basePath.Length).TrimStart('\\');

            foreach (var file in ioService.EnumerateFiles(logPath, searchPattern))
            {
                // FilePath joins the relative folder prefix with the file name, which is the form
                // GetLogFileStream accepts back.
                list.Add(new LogFile
                {
                    Name = file.Name,
                    LastWriteTimeUtc = file.LastWriteTimeUtc,
                    Size = string.Format(fileSizeFormatProvider, "{0:fs}", file.Length),
                    FolderName = folderName,
                    FilePath = ioService.CombinePaths(new[] { trimPath, file.Name })
                });
            }

            return list;
        }

        private DotNetNuke.Abstractions.Logging.ILogTypeInfo GetLogType(string logTypeKey)
        {
            // A missing key leaves cleanLogType null, so a blank LogTypeInfo is returned and
            // callers read its default CSS class and friendly name.
            GetLogTypeInfoDictionary().TryGetValue(logTypeKey, out LogTypeInfo cleanLogType);

            if (cleanLogType == null)
                cleanLogType = new LogTypeInfo();

            return cleanLogType;
        }

        /// <summary>
        /// Builds an HTML fragment in which each property becomes a paragraph with a bold name and
        /// an HTML-encoded value; Message is placed in a pre block. The exception is appended
        /// through its string form only when it has a non-empty hash, and the encoded server name
        /// comes last. A null entry yields an empty string.
        /// </summary>
        private string GetPropertiesText(DotNetNuke.Abstractions.Logging.ILogInfo logInfo)
        {
            var sb = new StringBuilder();

            if (logInfo != null)
            {
                foreach (var property in logInfo.LogProperties)
                {
                    if (property.PropertyName == "Message")
                    {
                        sb.Append("<p><strong>" + property.PropertyName + "</strong>:</br><pre>" + HttpUtility.HtmlEncode(property.PropertyValue) +
                                  "</pre></p>");
                    }
                    else
                    {
                        sb.Append("<p><strong>" + property.PropertyName + "</strong>:" + HttpUtility.HtmlEncode(property.PropertyValue) + "</p>");
                    }
                }

                if (!string.IsNullOrEmpty(logInfo.Exception.ExceptionHash))
                {
                    sb.Append(logInfo.Exception);
                }

                sb.Append("<p>ServerName: " + HttpUtility.HtmlEncode(logInfo.LogServerName) + "</p>");
            }

            return sb.ToString();
        }

        private string GetHostLogFilePath(string filePath)
        {
            // The target and the logs folder both go through ResolvePath, so the prefix check
            // compares paths produced the same way.
            var fullPath = ioService.ResolvePath(ioService.CombinePaths(new[] { globalsService.ApplicationMapPath, "portals\\_default\\logs", filePath }));
            var logsPath = ioService.ResolvePath(ioService.CombinePaths(new[] { globalsService.ApplicationMapPath, "portals\\_default\\logs" }));
            
            // The resolved path must stay inside the logs folder, so a relative path containing
            // ".." that climbs out of it (also to a sibling folder whose name starts the same) is rejected.
            if (!fullPath.StartsWith(logsPath + Path.DirectorySeparatorChar))
                throw new ArgumentException("Invalid file path.", "filePath");

            if(!ioService.FileExists(fullPath))
                throw new FileNotFoundException("File not found.", "filePath");

            return fullPath;
        }
        #endregion
    }
}
