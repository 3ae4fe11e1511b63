using System.Collections.Generic;
using System.Dynamic;
using SelteRo.Common;
using SelteRo.Common.App;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// DNN Localization service
    /// </summary>
    public interface ILocalizationService
    {
        /// <summary>
        /// Get the value of a known resource key from a resource file, using the resource enum
        /// </summary>
        /// <param name="localizationKey"></param>
        /// <param name="localizationFile"></param>
        /// <returns></returns>
        string Localize(string localizationKey, LocalizationFile localizationFile);

        /// <summary>
        /// Get the value of a known resource key from a resource file, using a resource root file
        /// </summary>
        /// <param name="localizationKey"></param>
        /// <param name="resourceRootFile"></param>
        /// <param name="language">If not supplied, current locale will be used</param>
        /// <returns></returns>
        string Localize(string localizationKey, string resourceRootFile, string language = null);

        /// <summary>
        /// Get the value of a known resource key from a resource file, using a resource root file
        /// </summary>
        /// <param name="localizationKey"></param>
        /// <param name="resourceRootFile"></param>
        /// <param name="portalSettings"></param>
        /// <param name="language">If not supplied, current locale will be used</param>
        /// <returns></returns>
        string Localize(string localizationKey, string resourceRootFile, IPortalSettings portalSettings, string language = null);

        /// <summary>
        /// Gets a collection of dictionaries with the specific section name for app translation
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="resourceRootFile"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        Dictionary<string, string> GetLocalization(PortalSettings portalSettings, string resourceRootFile, string language);
    }

    /// <summary>
    /// DNN Localization service
    /// </summary>
    [System.Obsolete("Use ILocalizationService instead. Marked in 1.18.")]
    public interface ILocalizationService<TApp> : ILocaleController
        where TApp : class, IApp
    {
        /// <summary>
        /// Gets a collection of dictionaries with the specific section name for app translation
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="localeCode"></param>
        /// <returns></returns>
        ExpandoObject GetLocalization(string sectionName, string localeCode, int portalId);

        /// <summary>
        /// Gets a localized text based on multiple options: app type, portal, sections, and other dnn localization methods
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="localeCode"></param>
        /// <param name="portalId"></param>
        /// <param name="key"></param>
        /// <param name="defaultText"></param>
        /// <returns></returns>
        string Localize(string sectionName, string localeCode, int portalId, string key, string defaultText);
    }
}
