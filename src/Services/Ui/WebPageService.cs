using System.Web.UI;
using SelteRo.Common2.Model;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace SelteRo.Common2.Services.Ui
{
    /// <summary>
    /// Hands includes to the site's client resources, which order them by priority: stylesheets
    /// for CssInclude, scripts for every other include.
    /// </summary>
    public class WebPageService : IWebPageService
    {
        public void RegisterInclude(Page page, ClientInclude include)
        {
            if (include is CssInclude)
                ClientResourceManager.RegisterStyleSheet(page, include.RelativeUrl, include.Priority);
            else
                ClientResourceManager.RegisterScript(page, include.RelativeUrl, include.Priority, "DnnBodyProvider");
        }
    }
}
