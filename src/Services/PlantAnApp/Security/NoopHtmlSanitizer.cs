/*
 * Implements IHtmlSanitizer as a pass-through. Both methods return their input unchanged, ignore
 * scopeSelector, and never invoke configureOptions.
 */
using SelteRo.Common2.Model.ElveZa.Security;
using System;

namespace SelteRo.Common2.Services.PlantAnApp.Security
{
    internal class NoopHtmlSanitizer : IHtmlSanitizer
    {
        public string MakeCssScoped(string input, string scopeSelector)
        {
            return input;
        }

        public string SanitizeHtml(string value, Action<HtmlSanitizationOptions> configureOptions = null)
        {
            return value;
        }
    }
}
