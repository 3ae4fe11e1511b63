/*
 * Holds the content-type strings for HTML, CSS and JavaScript as compile-time constants.
 */
namespace SelteRo.Common2.Constants
{
    public static class MimeTypes
    {
        public const string Html = "text/html";
        public const string Css = "text/css";
        public const string Javascript = "application/javascript";
    }
}
