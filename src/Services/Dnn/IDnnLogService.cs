using SelteRo.Common2.Model.DnnLogging;
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;
using System.IO;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Reads DNN event logs and log files on disk.
    /// </summary>
    public interface IDnnLogService
    {
        /// <summary>
        /// pageIndex and pageSize pick one page; totalRecords is the full count used to work out
        /// how many pages there are.
        /// </summary>
        List<DnnLogItem> GetLogItems(string logType, int pageSize, int pageIndex, int portalId, out int totalRecords);
        ///<summary>
        /// Retrieves Host Log files list
        ///</summary>
        ///<returns></returns>
        List<LogFile> GetHostLogFilesList();

        ///<summary>
        /// Retrieves Upgrade Log files list
        ///</summary>
        ///<returns></returns>
        List<LogFile> GetUpgradeLogList();

        /// <summary>
        /// Lists the log files written by this library itself.
        /// </summary>
        List<LogFile> GetSelteRoLogFilesList();

        ///<summary>
        /// Return file stream of a specific file
        ///</summary>
        ///
        FileStream GetLogFileStream(string filePath);

        /// <summary>
        /// Gets a log type info dictionary 
        /// </summary>
        /// <returns></returns>
        Dictionary<string, LogTypeInfo> GetLogTypeInfoDictionary();

    }
}
