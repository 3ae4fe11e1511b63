/*
 * Adapts a Web Forms control as a render container. Includes are registered on the control's page
 * through IWebPageService, and rendered HTML is either appended to the control's own inner HTML or
 * placed inside new div children.
 */
using SelteRo.Common2.Model;
using SelteRo.Common2.Services.Ui;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SelteRo.Common2.Templating.Containers
{
    /// <summary>
    ///     Wraps the render contents inside an asp control
    /// </summary>
    public class AspControlContainer : IRenderContainer
    {
        private readonly IWebPageService webPageService;

        private Control  _control;

        /// <summary>
        /// The constructor is internal, so outside code gets instances from a factory such as
        /// DefaultRenderContainerFactory.
        /// </summary>
        internal AspControlContainer(Control control, IWebPageService webPageService)
        {
            _control = control;
            this.webPageService = webPageService;
        }

        public void Include(ClientInclude include)
        {
            this.webPageService.RegisterInclude(this._control.Page, include);
        }

        /// <summary>
        ///     Render contents wrapping them within the current instance
        /// </summary>
        /// <param name="contents"></param>
        public void Render(string contents)
        {
            // An HtmlGenericControl gathers every call in its own InnerHtml. Any other control
            // gets one new div child per call.
            if (_control is HtmlGenericControl)
            {
                (_control as HtmlGenericControl).InnerHtml += contents;
            }
            else
            {
                var dv = new HtmlGenericControl("div");
                dv.InnerHtml = contents;
                _control.Controls.Add(dv);
            }
        }

        /// <summary>
        ///     Clears all the rendered contents
        /// </summary>
        public void Clear()
        {
            // Child controls are removed first, so the divs added by Render are dropped as well.
            _control.Controls.Clear();
            if (_control is HtmlGenericControl)
            {
                (_control as HtmlGenericControl).InnerHtml = "";
            }
        }
    }
}
