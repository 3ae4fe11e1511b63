// Stand-in for DNN's DotNetNuke.Services.Exceptions.Exceptions: the site's exception log, kept in memory by the host.
using System;
using System.Collections.Generic;

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>The exceptions logged so far, oldest first; the host reads them.</summary>
        public static readonly List<Exception> Logged = new List<Exception>();

        public static void LogException(Exception exc)
        {
            lock (Logged)
            {
                Logged.Add(exc);
            }
        }
    }
}
