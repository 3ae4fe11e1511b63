/*
 * Describes one log file for a listing: its name, folder, full path, last write time in UTC, and
 * its size kept as text.
 */
using System;

namespace SelteRo.Common2.Model.DnnLogging
{
    public class LogFile
    {
        public string Name { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public string Size { get; set; }
        public string FolderName { get; set; }
        public string FilePath { get; set; }
    }
}
