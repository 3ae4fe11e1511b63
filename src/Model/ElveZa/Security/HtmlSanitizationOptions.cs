using System.Collections.Generic;

namespace SelteRo.Common2.Model.ElveZa.Security
{
    /// <summary>
    /// Defines various parameters used to configure the sanitizer behavior.
    /// </summary>
    public class HtmlSanitizationOptions
    {
        /// <summary>
        /// Forces anchors in the sanitized HTML to be marked as nofollow.
        /// </summary>
        public bool ForceAnchorNoFollow { get; set; }

        /// <summary>
        /// Enables the allowance of data-* attributes in tags.
        /// </summary>
        public bool AllowDataAttributes { get; set; }

        /// <summary>
        /// Disable URI sanitization.
        /// </summary>
        public bool DisableUriSanitization { get; set; }

        /// <summary>
        /// The allowed URI schemes to be used in the sanitized HTML.
        /// </summary>
        public List<string> AllowedSchemes { get; set; }

        /// <summary>
        /// Defines which HTML tag attributes are treated as URIs and verified against allowed schemes.
        /// </summary>
        public List<string> UriAttributes { get; set; }

        /// <summary>
        /// Defines how the sanitizer treats tags.
        /// </summary>
        public OperationMode TagsOperationMode { get; set; }

        /// <summary>
        /// Collection of tags to either consider or not, according to the TagsOperationMode.
        /// </summary>
        public List<string> TagsToConsider { get; set; }

        /// <summary>
        /// Collection of tags that should be stripped from the sanitized HTML.
        /// </summary>
        public List<string> TagsToRemove { get; set; }

        /// <summary>
        /// Defines how the sanitizer treats HTML attributes.
        /// </summary>
        public OperationMode AttributesOperationMode { get; set; }

        /// <summary>
        /// Collection of attributes to either consider or not, according to the AttributesOperationMode. 
        /// </summary>
        public List<string> AttributesToConsider { get; set; }

        /// <summary>
        /// Defines how the sanitizer handles CSS properties.
        /// </summary>
        public OperationMode CssPropertiesOperationMode { get; set; }

        /// <summary>
        /// Collection containing the CSS properties used to either consider or not, according to the CssPropertiesOperationMode.
        /// </summary>
        public List<string> CssPropertiesToConsider { get; set; }

        /// <summary>
        /// Determines how the sanitizer handles the CSS classes from elements. 
        /// </summary>
        public OperationMode CssClassesOperationMode { get; set; }

        /// <summary>
        /// List of the CSS classes that are either allowed or not according to the CssClassesOperationMode.
        /// </summary>
        public List<string> CssClassesToConsider { get; set; }
    }
}
