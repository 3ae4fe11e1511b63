/*
 * Scopes CSS to a selector and sanitizes HTML; options are set through an optional callback that
 * defaults to null.
 */
using System;
using SelteRo.Common2.Model.ElveZa.Security;

namespace SelteRo.Common2.Services.PlantAnApp.Security
{
    public interface IHtmlSanitizer
    {
        string MakeCssScoped(string input, string scopeSelector);

        string SanitizeHtml(string value,
            Action<HtmlSanitizationOptions> configureOptions = null);
    }
}
