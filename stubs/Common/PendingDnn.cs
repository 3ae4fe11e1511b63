// Pending stand-ins for the DNN site services (part 1) of types owned by other areas not yet in the build: the maker's
// helpers (URI, validation, e-mail check, file sizes, actions, lists, tenancy, app info) and the container's IoCInject.
// To be reconciled at merge with the real ones (only the members the site services call).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;

namespace SelteRo.Common
{
    public static class UriUtil
    {
        public static string DropQueryString(string url) => url == null ? null : url.Split('?')[0];

        public static bool IsAbsoluteUrl(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message, object field, object value) : base(message)
        {
        }
    }

    public class AppInfo
    {
        public string Build { get; set; }
    }
}

namespace SelteRo.Common.Extensions
{
    public static class PortalSettingsExtensions
    {
        public static IPortalAliasInfo GetPortalAlias(this IPortalSettings settings) => (settings as PortalSettings)?.PortalAlias;
    }
}

namespace SelteRo.Common.Actions
{
    public class ActionContext
    {
        public PortalSettings PortalSettings { get; set; }
        /// <summary>Values by name; a missing name reads as null.</summary>
        public System.Collections.Hashtable DataStore { get; } = new System.Collections.Hashtable(StringComparer.OrdinalIgnoreCase);
    }
}

namespace PlantAnApp.Lists.Models
{
    public class ListItem
    {
        public ListItem(string text, string value, string id)
        {
            Text = text;
            Value = value;
            Id = id;
        }

        public string Text { get; }
        public string Value { get; }
        public string Id { get; }
    }
}

namespace PlantAnApp.Lib.Helpers.Parsing
{
    public static class RegexUtil
    {
        private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsEmail(string text) => text != null && Email.IsMatch(text);
    }
}

namespace PlantAnApp.Lib.Helpers.IO
{
    /// <summary>Formats a byte count with "{0:fs}" as B, KB, MB or GB.</summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType) => formatType == typeof(ICustomFormatter) ? this : null;

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format != "fs" || !(arg is long || arg is int))
                return arg is IFormattable formattable ? formattable.ToString(format, null) : arg?.ToString();
            double size = Convert.ToInt64(arg);
            var units = new[] { "B", "KB", "MB", "GB", "TB" };
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? size + " B" : size.ToString("0.##") + " " + units[unit];
        }
    }
}

namespace PlantAnApp.Tenancy.Models
{
    public interface ISameAppTenant
    {
    }
}

namespace PlantAnApp.Tenancy.Services
{
    public interface ISameAppTenantService
    {
        object GetInternalTenantObject(PlantAnApp.Tenancy.Models.ISameAppTenant tenant);
    }
}

namespace SelteRo.Common2.IoC
{
    /// <summary>Until the container is in the build there is no service to resolve: no instance (or its default).</summary>
    public struct IoCInject<TService>
    {
        public TService Instance => throw new InvalidOperationException("No container: " + typeof(TService).Name + " cannot be resolved.");

        public TService InstanceOrDefault => default(TService);
    }
}
