/*
 * Makes render containers, either in memory for reading output back or bound to a Web Forms
 * Control.
 */
using SelteRo.Common2.Templating.Containers;
using System.Web.UI;

namespace SelteRo.Common2.Templating
{
    public interface IRenderContainerFactory
    {
        IInMemoryRenderContainer CreateInMemory();
        IRenderContainer Create(Control control);
    }
}
