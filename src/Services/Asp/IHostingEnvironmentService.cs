namespace SelteRo.Common2.Services.Asp
{
    /// <summary>
    /// Maps a virtual path of the site to its place on disk.
    /// </summary>
    public interface IHostingEnvironmentService
    {
        string MapPath(string virtualPath);
    }
}
