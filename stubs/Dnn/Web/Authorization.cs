// Stand-in for DNN's Web API authorization filters (DotNetNuke.Web.Api): the filter base that asks
// IsAuthorized before an action runs, and DnnAuthorize over the current user's roles.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Web.Api
{
    /// <summary>Marks a filter that replaces the default authorization level of the action.</summary>
    public interface IOverrideDefaultAuthLevel
    {
    }

    /// <summary>What a filter decides on: the action's context; a refusal answers 401.</summary>
    public class AuthFilterContext
    {
        public AuthFilterContext(HttpActionContext actionContext, string authFailureMessage)
        {
            ActionContext = actionContext;
            AuthFailureMessage = authFailureMessage;
        }

        public HttpActionContext ActionContext { get; }

        public string AuthFailureMessage { get; set; }

        public virtual void HandleUnauthorizedRequest() =>
            ActionContext.Response = ActionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, AuthFailureMessage);
    }

    /// <summary>Runs before the action; actions or controllers marked [AllowAnonymous] are not checked.</summary>
    public abstract class AuthorizeAttributeBase : AuthorizationFilterAttribute
    {
        public abstract bool IsAuthorized(AuthFilterContext context);

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() ||
                actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
                return;

            var context = new AuthFilterContext(actionContext, "Authorization has been denied for this request.");
            if (!IsAuthorized(context))
                context.HandleUnauthorizedRequest();
        }
    }

    /// <summary>
    /// Signed-in users only; none of DenyRoles, one of StaticRoles when given (lists separated by ',' or ';');
    /// AuthTypes, when given, lists the authentication types (set at login) allowed.
    /// </summary>
    public class DnnAuthorizeAttribute : AuthorizeAttributeBase, IOverrideDefaultAuthLevel
    {
        public string StaticRoles { get; set; }

        public string DenyRoles { get; set; }

        public string AuthTypes { get; set; }

        public override bool IsAuthorized(AuthFilterContext context)
        {
            var user = UserController.Instance.GetCurrentUserInfo();
            if (user == null || user.UserID <= 0)
                return false;
            if (!string.IsNullOrWhiteSpace(AuthTypes) &&
                !Split(AuthTypes).Contains(HttpContext.Current?.Request.Cookies["authentication"]?.Value ?? "", StringComparer.OrdinalIgnoreCase))
                return false;
            if (!user.IsSuperUser && Split(DenyRoles).Any(user.IsInRole))
                return false;
            var roles = Split(StaticRoles);
            return roles.Length == 0 || roles.Any(user.IsInRole);
        }

        private static string[] Split(string list) =>
            (list ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
    }
}
