// Stand-in for DNN's DotNetNuke.Services.Exceptions.Exceptions: the site's exception log, kept in memory by the host.
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>The exceptions logged so far, oldest first; the host reads them.</summary>
        public static readonly List<Exception> Logged = new List<Exception>();

        /// <summary>Also adds a GENERAL_EXCEPTION entry with the exception's message to the event log.</summary>
        public static void LogException(Exception exc)
        {
            lock (Logged)
            {
                Logged.Add(exc);
            }

            var log = new LogInfo { LogTypeKey = "GENERAL_EXCEPTION", LogPortalID = PortalSettings.Current?.PortalId ?? -1, Exception = new ExceptionInfo(exc) };
            log.AddProperty("Message", exc.Message);
            new LogController().AddLog(log);
        }
    }
}
