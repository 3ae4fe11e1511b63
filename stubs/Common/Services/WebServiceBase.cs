// Stand-in for the maker's handler base (SelteRo.Common.Services.WebServiceBase): an .ashx handler that
// runs the public method named by the query's "method", each method taking the request's HttpContext.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;

namespace SelteRo.Common.Services
{
    public abstract class WebServiceBase : IHttpHandler
    {
        public virtual bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var name = context.Request.QueryString["method"];
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.DeclaringType != typeof(object) &&
                                     m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(HttpContext));
            if (method == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Write("{\"error\": \"Unknown method.\"}");
                return;
            }

            context.Response.ContentType = "application/json";
            try
            {
                method.Invoke(this, new object[] { context });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
