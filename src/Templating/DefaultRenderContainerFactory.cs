using System.Web.UI;
using SelteRo.Common2.Services.Ui;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating
{
    /// <summary>
    ///     Default implementation for creating render containers
    /// </summary>
    public class DefaultRenderContainerFactory : IRenderContainerFactory
    {
        /// <summary>
        /// Passed on to every AspControlContainer so includes can be registered on the host page.
        /// </summary>
        private readonly IWebPageService webPageService;

        /// <summary>
        ///     Default implementation for creating render containers
        /// </summary>
        public DefaultRenderContainerFactory(IWebPageService webPageService)
        {
            this.webPageService = webPageService;
        }

        /// <summary>
        ///     Creates a render container which is in memory
        /// </summary>
        /// <returns></returns>
        public IInMemoryRenderContainer CreateInMemory()
        {
            // A fresh container per call, so rendered contents and includes are never shared
            // between renders.
            return new ObjectContainer();
        }

        /// <summary>
        ///     Creates a render container which wraps rendered content within a control
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public IRenderContainer Create(Control control)
        {
            return new AspControlContainer(control, this.webPageService);
        }
    }
}
