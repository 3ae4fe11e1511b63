using System.Web.UI;
using SelteRo.Common2.Model;

namespace SelteRo.Common2.Services.Ui
{
    /// <summary>
    /// Registers client includes (scripts and stylesheets) on a page.
    /// </summary>
    public interface IWebPageService
    {
        void RegisterInclude(Page page, ClientInclude include);
    }
}
