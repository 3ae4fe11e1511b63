// Stand-in for DNN's event log (DotNetNuke.Services.Log.EventLog): log entries, log types and their controllers, held by the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DotNetNuke.Abstractions.Logging;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Log.EventLog
{
    public class LogDetailInfo : ILogDetailInfo
    {
        public LogDetailInfo() { }
        public LogDetailInfo(string name, string value)
        {
            PropertyName = name;
            PropertyValue = value;
        }

        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
    }

    public class LogProperties : List<ILogDetailInfo>, ILogProperties
    {
        /// <summary>The properties as "name: value" text, cut to 75 characters.</summary>
        public string Summary
        {
            get
            {
                var text = string.Join("; ", this.Select(p => p.PropertyName + ": " + p.PropertyValue));
                return text.Length > 75 ? text.Substring(0, 75) + "..." : text;
            }
        }
    }

    public class ExceptionInfo : IExceptionInfo
    {
        public ExceptionInfo() { }

        public ExceptionInfo(Exception exception)
        {
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            Source = exception.Source;
            InnerMessage = exception.InnerException?.Message;
            using (var md5 = MD5.Create())
                ExceptionHash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(exception.GetType().FullName + exception.Message + exception.StackTrace)));
        }

        public string ExceptionHash { get; set; } = "";
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Source { get; set; }
        public string InnerMessage { get; set; }

        /// <summary>The exception as HTML.</summary>
        public override string ToString() =>
            string.IsNullOrEmpty(ExceptionHash) ? "" :
            "<p><strong>Message:</strong> " + HttpUtility.HtmlEncode(Message) + "</p>" +
            (InnerMessage == null ? "" : "<p><strong>InnerMessage:</strong> " + HttpUtility.HtmlEncode(InnerMessage) + "</p>") +
            "<p><strong>Source:</strong> " + HttpUtility.HtmlEncode(Source) + "</p>" +
            "<p><strong>StackTrace:</strong><pre>" + HttpUtility.HtmlEncode(StackTrace) + "</pre></p>";
    }

    public class LogInfo : ILogInfo
    {
        public string LogGuid { get; set; } = Guid.NewGuid().ToString();
        public string LogFileId { get; set; } = "";
        public string LogTypeKey { get; set; }
        public string LogUserName { get; set; }
        public int LogPortalID { get; set; } = -1;
        public string LogPortalName { get; set; }
        public DateTime LogCreateDate { get; set; } = DateTime.Now;
        public string LogServerName { get; set; } = Globals.ServerName;
        public LogProperties LogProperties { get; set; } = new LogProperties();
        public ExceptionInfo Exception { get; set; } = new ExceptionInfo();

        ILogProperties ILogInfo.LogProperties => LogProperties;
        IExceptionInfo ILogInfo.Exception => Exception;

        public void AddProperty(string propertyName, string propertyValue) => LogProperties.Add(new LogDetailInfo(propertyName, propertyValue));
    }

    public class LogTypeInfo : ILogTypeInfo
    {
        public string LogTypeKey { get; set; }
        public string LogTypeFriendlyName { get; set; }
        public string LogTypeCssClass { get; set; }
    }

    public class LogController
    {
        /// <summary>
        /// This stub adds every entry to the in-memory site's list, whatever its log type; DNN
        /// instead hands the entry to its logging provider, whose database provider stores it only
        /// when logging is active for that log type.
        /// </summary>
        public void AddLog(LogInfo logInfo)
        {
            lock (InMemorySite.Sync)
                InMemorySite.Logs.Add(logInfo);
        }

        /// <summary>One page (newest first) of the portal's entries (all portals for -1) of the type ("" for all types).</summary>
        public List<LogInfo> GetLogs(int portalID, string logType, int pageSize, int pageIndex, ref int totalRecords)
        {
            var logs = InMemorySite.Logs.ToList()
                .Where(l => (portalID < 0 || l.LogPortalID == portalID) && (string.IsNullOrEmpty(logType) || l.LogTypeKey == logType))
                .OrderByDescending(l => l.LogCreateDate).ToList();
            totalRecords = logs.Count;
            return logs.Skip(pageIndex * pageSize).Take(pageSize).ToList();
        }

        public virtual Dictionary<string, LogTypeInfo> GetLogTypeInfoDictionary() =>
            InMemorySite.LogTypes.ToList().ToDictionary(t => t.LogTypeKey);
    }

    public class EventLogController : IEventLogger
    {
        /// <summary>Logs the event with the business object's simple properties.</summary>
        public void AddLog(object businessObject, IPortalSettings portalSettings, int userID, string userName, EventLogType logType)
        {
            var log = new LogInfo
            {
                LogTypeKey = logType.ToString(),
                LogPortalID = portalSettings?.PortalId ?? -1,
                LogPortalName = portalSettings?.PortalName,
                LogUserName = string.IsNullOrEmpty(userName) ? UserController.GetUserById(-1, userID)?.Username : userName
            };
            if (businessObject != null)
                foreach (var property in businessObject.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                    && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(Guid) || p.PropertyType == typeof(DateTime))))
                    log.AddProperty(property.Name, Convert.ToString(property.GetValue(businessObject)));
            new LogController().AddLog(log);
        }
    }
}
