/*
 * Writes an uploaded file's absolute and relative URLs, physical path, LinkClick link and file id
 * into an action context's data store, each under a field name the caller chooses. The two
 * positional overloads wrap their arguments in an options object with ForceDownload set to true
 * and delegate to the options overload. That overload resolves the virtual file, picks a
 * portal-relative or host-level URL, then sets only the fields whose names are non-empty.
 */
using SelteRo.Common;
using SelteRo.Common.Actions;
using DotNetNuke.Services.FileSystem;
using PlantAnApp.Filesystem.Services;

namespace SelteRo.Common2.Services.Tokenization
{
    public class TokenService : ITokenService
    {
        private readonly IVirtualFileSystemService virtualFileSystemService;

        public TokenService(IVirtualFileSystemService virtualFileSystemService)
        {
            this.virtualFileSystemService = virtualFileSystemService;
        }
        public void ExpandFileInfoTokens(IFileInfo file, string storeAbsoluteURL, string storeRelativeURL, string storePhysicalPath, string storeLinkClick, ActionContext context)
        {
            // No file-id field is written, because StoreFileId is passed as null.
            ExpandFileInfoTokens(file, storeAbsoluteURL, storeRelativeURL, storePhysicalPath, storeLinkClick, null, context);
        }

        public void ExpandFileInfoTokens(IFileInfo file, string storeAbsoluteURL, string storeRelativeURL, string storePhysicalPath, string storeLinkClick, string storeFileId, ActionContext context)
        {
            // ForceDownload is fixed to true here, and it only affects the LinkClick link built
            // for a real portal.
            ExpandFileInfoTokens(new ExpandFileInfoTokensOptions
            {
                File = file,
                StoreAbsoluteURL = storeAbsoluteURL,
                StorePhysicalPath = storePhysicalPath,
                StoreLinkClick = storeLinkClick,
                StoreRelativeURL = storeRelativeURL,
                StoreFileId = storeFileId,
                Context = context,
                ForceDownload = true
            });
        }

        /// <summary>
        /// Expands expression tokens (upload specific) to fields in the data store
        /// </summary>
        public void ExpandFileInfoTokens(ExpandFileInfoTokensOptions options)
        {
            // PortalId -1, or no portal settings, marks a host-level context, which gets a
            // host-scoped LinkClick URL instead of a path under the portal home directory.
            var isRealPortal = (options.Context.PortalSettings?.PortalId ?? -1) != -1;

            var vf = options.VirtualFile;
            // A virtual file already supplied in the options is used as is; otherwise it is
            // derived from File through the virtual file system service.
            vf = vf ?? virtualFileSystemService.FileFromUnknown(options.File);
            // A portal URL is HomeDirectory followed directly by RelativePath, so "/site/" and
            // "docs/a.pdf" give "/site/docs/a.pdf". A host context instead gets a LinkClick URL
            // that carries the host GUID.
            string url = isRealPortal ? (options.Context.PortalSettings.HomeDirectory + vf.RelativePath) : DotNetNuke.Common.Globals.LinkClick("FileID=" + vf.FileId, -1, -1, false, true, -1, true, DotNetNuke.Entities.Host.Host.GUID);

            // Names may be given as tokens, so "[FileUrl]" is trimmed to "FileUrl" and used as
            // both key and Name. Any existing entry under that key is overwritten, and the stored
            // value is the URL made absolute.
            if (!string.IsNullOrEmpty(options.StoreAbsoluteURL))
                options.Context.DataStore[options.StoreAbsoluteURL.Trim(new[] { '[', ']' })] = new ContextField
                {
                    Name = options.StoreAbsoluteURL.Trim(new[] { '[', ']' }),
                    ValueObj = url.ToAbsoluteUrl(true)
                };

            if (!string.IsNullOrEmpty(options.StoreRelativeURL))
                options.Context.DataStore[options.StoreRelativeURL.Trim(new[] { '[', ']' })] = new ContextField
                {
                    Name = options.StoreRelativeURL.Trim(new[] { '[', ']' }),
                    ValueObj = url
                };

            if (!string.IsNullOrEmpty(options.StorePhysicalPath))
                options.Context.DataStore[options.StorePhysicalPath.Trim(new[] { '[', ']' })] = new ContextField
                {
                    Name = options.StorePhysicalPath.Trim(new[] { '[', ']' }),
                    ValueObj = vf.PhysicalPath
                };

            // A real portal gets its own portal-scoped link that honours ForceDownload, while in a
            // host context the URL above is already a LinkClick link and is reused.
            if (!string.IsNullOrEmpty(options.StoreLinkClick))
                options.Context.DataStore[options.StoreLinkClick.Trim(new[] { '[', ']' })] = new ContextField
                {
                    Name = options.StoreLinkClick.Trim(new[] { '[', ']' }),
                    ValueObj = isRealPortal ? DotNetNuke.Common.Globals.LinkClick("FileID=" + vf.FileId, -1, -1, false, options.ForceDownload, options.Context.PortalSettings.PortalId, true, options.Context.PortalSettings.GUID.ToString()) : url
                };

            if (!string.IsNullOrEmpty(options.StoreFileId))
                options.Context.DataStore[options.StoreFileId.Trim(new[] { '[', ']' })] = new ContextField
                {
                    Name = options.StoreFileId.Trim(new[] { '[', ']' }),
                    ValueObj = vf != null ? vf.FileId : -1
                };
        }
    }
}
