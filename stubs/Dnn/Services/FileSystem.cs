// Stand-in for DNN's DotNetNuke.Services.FileSystem namespace (so far only the file system helpers class src names).
namespace DotNetNuke.Services.FileSystem
{
    public class FileSystemUtils
    {
    }
}
