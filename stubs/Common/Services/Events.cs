// Stand-in for the maker's connector and file system contracts (PlantAnApp.Connectors.Models, PlantAnApp.Filesystem.Services).
using System;
using DotNetNuke.Services.FileSystem;

namespace PlantAnApp.Connectors.Models
{
    /// <summary>Raised when a connector is updated or deleted.</summary>
    public class ConnectorChangeEventArgs : EventArgs
    {
    }
}

namespace PlantAnApp.Filesystem.Services
{
    /// <summary>A file as the site serves it: its path under the portal home, id and place on disk.</summary>
    public class VirtualFile
    {
        public string RelativePath { get; set; }
        public int FileId { get; set; }
        public string PhysicalPath { get; set; }
    }

    public interface IVirtualFileSystemService
    {
        VirtualFile FileFromUnknown(IFileInfo file);
    }

    /// <summary>Files of the site's file manager.</summary>
    public class VirtualFileSystemService : IVirtualFileSystemService
    {
        public VirtualFile FileFromUnknown(IFileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            return new VirtualFile { RelativePath = file.RelativePath, FileId = file.FileId, PhysicalPath = file.PhysicalPath };
        }
    }
}
