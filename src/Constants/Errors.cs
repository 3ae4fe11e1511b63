/*
 * Composite-format templates for error messages; the {0} and {1} placeholders are filled with
 * string.Format.
 */
namespace SelteRo.Common2.Constants
{
    public class Errors
    {
        public const string UnableToRegisterDuplicateDefault = "The default service '{0}' (without key) is already registered as '{1}'.";
        public const string UnableToFindTypeStr = "The requested type string '{0}' cannot be found in the current app domain.";
        public const string TypeMismatchExceptionFormat = "The required argument type '{0}' does not inherit type '{1}'.";
    }
}
