using System.Collections.Generic;

namespace SelteRo.Common2.Model.ElveZa.Security
{
    /// <summary>
    /// Provides convenience extensions to facilitate code reuse or usage of options as DTO's.
    /// </summary>
    public static class HtmlSanitizationOptionsExtensions
    {
        /// <summary>
        /// Disables the sanitization of CSS properties.
        /// </summary>
        public static HtmlSanitizationOptions DisableCssPropertySanitization(this HtmlSanitizationOptions options)
        {
            // Denying mode with an empty list denies nothing, so every CSS property passes
            // through.
            options.CssPropertiesOperationMode = OperationMode.Denying;
            options.CssPropertiesToConsider = new List<string>();
            return options;
        }

        /// <summary>
        /// Disables the sanitization of CSS classes.
        /// </summary>
        public static HtmlSanitizationOptions DisableCssClassesSanitization(this HtmlSanitizationOptions options)
        {
            // Same pattern as for properties: an empty deny list lets every CSS class through.
            options.CssClassesOperationMode = OperationMode.Denying;
            options.CssClassesToConsider = new List<string>();
            return options;
        }

        /// <summary>
        /// Disables the sanitization of URI attributes, allowing them to be whatever value they may have.
        /// </summary>
        public static HtmlSanitizationOptions DisableUriAttributesSanitization(this HtmlSanitizationOptions options)
        {
            // With no attribute treated as a URI, no attribute value is checked against
            // AllowedSchemes.
            options.UriAttributes = new List<string>();
            return options;
        }
    }
}
