/*
 * Extends DNN's IServicesFramework with per-page registration of AJAX script and anti-forgery
 * support, and the service route root.
 */
using DotNetNuke.Framework;
using System.Web.UI;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IServicesFrameworkLoader: IServicesFramework
    {
        void RegisterAjaxAntiForgery(Page page);
        void RegisterAjaxScript(Page page);
        string GetServiceFrameworkRoot();
    }
}
