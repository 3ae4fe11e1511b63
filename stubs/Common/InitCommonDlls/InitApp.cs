// Stand-in for the maker's SelteRo.Common.InitCommonDlls.InitApp: the common libraries' per-request check at begin request.
using System;

namespace SelteRo.Common.InitCommonDlls
{
    public class InitApp
    {
        /// <summary>True when the check ended the request with a redirect; this site has nothing to redirect.</summary>
        public bool CheckForRedirect(object sender, EventArgs e)
        {
            return false;
        }
    }
}
