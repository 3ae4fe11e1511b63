/*
 * Resolves localized strings and whole compiled resource files through the DNN localization
 * provider captured once at construction. The lookups that accept a resource file path first
 * require an application-relative path and throw ArgumentException otherwise. GetLocalization
 * instead normalizes its path and skips that check.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace SelteRo.Common2.Services.Dnn
{
    public class LocalizationService : ILocalizationService
    {
        private readonly ILocalizationProvider localizationProvider;
        
        
        public LocalizationService()
        {
            localizationProvider = LocalizationProvider.Instance;
        }
        
        public string Localize(string localizationKey, LocalizationFile localizationFile)
        {
            // Both branches resolve to the global resource file.
            var filePath = Localization.GlobalResourceFile;
            if (localizationFile == LocalizationFile.GlobalResourceFile)
                filePath = Localization.GlobalResourceFile;
            
            return localizationProvider.GetString(localizationKey, filePath);
        }
        
        public string Localize(string localizationKey, string resourceRootFile, string language)
        {
            if (!IsApplicationRelativePath(resourceRootFile))
                throw new ArgumentException("File path must be application relative. It should start with ~/, / or \\.", nameof(resourceRootFile));
            
            return localizationProvider.GetString(localizationKey, resourceRootFile, language);
        }

        public string Localize(string localizationKey, string resourceRootFile, IPortalSettings portalSettings, string language)
        {
            if (!IsApplicationRelativePath(resourceRootFile))
                throw new ArgumentException("File path must be application relative. It should start with ~/, / or \\.", nameof(resourceRootFile));
            
            // The portal settings reach the provider only if they are a PortalSettings instance;
            // any other IPortalSettings implementation becomes null through the as-cast.
            return localizationProvider.GetString(localizationKey, resourceRootFile, language, portalSettings as PortalSettings);
        }

        public Dictionary<string, string> GetLocalization(PortalSettings portalSettings, string resourceRootFile, string language)
        {
            // Example: "~/App_LocalResources/View.ascx.resx" becomes
            // "/app_localresources/view.ascx.resx", and a null path throws NullReferenceException
            // here.
            resourceRootFile = resourceRootFile.Replace("~/", "/").ToLowerInvariant();
            return localizationProvider.GetCompiledResourceFile(portalSettings, resourceRootFile, language);
        }

        private bool IsApplicationRelativePath(string filePath)
        {
            // Accepts "~/a", "/a" or "\a" but rejects "a/b", and a null path throws
            // NullReferenceException instead of returning false.
            return filePath.StartsWith("~/") || filePath.StartsWith("/") || filePath.StartsWith("\\");
        }
    }
}
