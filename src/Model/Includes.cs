/*
 * Describes stylesheet and script includes and turns their configured URL into one a page can use.
 * Resolve leaves root-relative and http(s) URLs alone, expands "~/" against the application path,
 * and otherwise substitutes path tokens and prefixes baseUrl when the result is relative to the
 * current folder.
 */
using SelteRo.Common;
using SelteRo.Common2.Constants;
using System;
using System.Threading;
using System.Web;

namespace SelteRo.Common2.Model
{
    public abstract class ClientInclude
    {
        public abstract int Priority { get; set; }
        public abstract string Extension { get; }
        public virtual string RelativeUrl { get; set; }
        public virtual bool Lazy { get; set; }
        public abstract string MimeType { get; }

        public void Resolve(AppInfo appinfo, string baseUrl)
        {
            var url = RelativeUrl;

            // Is it a full url? If so, then we're done
            if (url[0] == '/' || url.IndexOf("http://", StringComparison.OrdinalIgnoreCase) == 0 || url.IndexOf("https://", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            if (url.IndexOf("~/") == 0)
            {
                // For example, a virtual path of "/app" with "~/x.css" gives "/app/x.css"; a root
                // path "/" trims to "", giving "/x.css".
                url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + url.Substring(1);
            } else { 
                url = TokenUtil.Tokenize(url, tokenName => TokenUtil.ReplaceSharedPathTokens(appinfo, tokenName), null, "[]");

                if (UriUtil.IsRelativeToCurrentFolder(url))
                {
                    url = baseUrl + "/" + url;
                }
            }
            // Only the first Resolve call stores its result, so later calls cannot overwrite or
            // re-prefix it.
            if (Interlocked.CompareExchange(ref _isResolved, 1, 0) == 0) {
                RelativeUrl = url;
            }
        }
        int _isResolved;
    }

    public class CssInclude : ClientInclude
    {
        public override string Extension { get { return "css"; } }
        public override string MimeType { get { return MimeTypes.Css; } }
        public override int Priority { get; set; } = 100;
    }

    public class JsInclude : ClientInclude
    {
        public override string Extension { get { return "js"; } }
        public override string MimeType { get { return MimeTypes.Javascript; } }
        public override int Priority { get; set; } = 100;
    }
}
