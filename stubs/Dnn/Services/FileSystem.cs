// Stand-in for DNN's DotNetNuke.Services.FileSystem namespace (so far only the file system helpers class src names).
namespace DotNetNuke.Services.FileSystem
{
    public class FileSystemUtils
    {
    }
}

namespace DotNetNuke.Services.FileSystem
{
    public interface IFileInfo
    {
        int FileId { get; }
        string FileName { get; }
        string RelativePath { get; }
        int PortalId { get; }
        string PhysicalPath { get; }
    }
}
