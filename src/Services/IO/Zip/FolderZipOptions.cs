using System;

namespace SelteRo.Common2.Services.IO.Zip
{
    /// <summary>
    /// One folder to archive: its path, whether entries keep the full path, subfolders, a file
    /// suffix to leave out and the oldest file time to take.
    /// </summary>
    public class FolderZipOptions
    {
        public string Name { get; set; }
        public bool UseFullPath { get; set; }
        public bool IncludeSubfolders { get; set; }
        public string ExceptFile { get; set; }
        public DateTime? Since { get; set; }
    }
}
