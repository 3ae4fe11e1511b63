using DotNetNuke.Services.FileSystem;
using PlantAnApp.Filesystem.Services;
using SelteRo.Common.Actions;

namespace SelteRo.Common2.Services.Tokenization
{
    /// <summary>
    /// Stores a file's URLs, path, LinkClick and id as fields of an action context, under the
    /// names given (a null or empty name stores nothing).
    /// </summary>
    public interface ITokenService
    {
        void ExpandFileInfoTokens(IFileInfo file, string storeAbsoluteURL, string storeRelativeURL, string storePhysicalPath, string storeLinkClick, ActionContext context);
        void ExpandFileInfoTokens(IFileInfo file, string storeAbsoluteURL, string storeRelativeURL, string storePhysicalPath, string storeLinkClick, string storeFileId, ActionContext context);
        void ExpandFileInfoTokens(ExpandFileInfoTokensOptions options);
    }

    public class ExpandFileInfoTokensOptions
    {
        public IFileInfo File { get; set; }
        public VirtualFile VirtualFile { get; set; }
        public string StoreAbsoluteURL { get; set; }
        public string StoreRelativeURL { get; set; }
        public string StorePhysicalPath { get; set; }
        public string StoreLinkClick { get; set; }
        public string StoreFileId { get; set; }
        public ActionContext Context { get; set; }
        public bool ForceDownload { get; set; }
    }
}
