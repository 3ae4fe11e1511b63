// Stand-in for the maker's licence store (SelteRo.Common.Licensing.v3, PlantAnApp.Licensing): this build has no licence server, so the store always refuses.
using System;
using System.Collections.Generic;
using PlantAnApp.Licensing.Model;

namespace SelteRo.Common.Licensing.v3
{
    public enum LicenseStatus
    {
        Unlicensed,
        Licensed
    }

    /// <summary>A licence offered for activation.</summary>
    public class LicenseInfo
    {
        public string ProductCode { get; set; }
        public string LicenseKey { get; set; }
    }

    public class ActivationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Refuses every activation: no app is licensed, no feature is granted, nothing unlocks.</summary>
    public static class LicenseStore
    {
        public const string RefusedMessage = "Activation refused: no licence server is available to this build.";

        public static IList<Feature> GetFeatures() => new List<Feature>();

        public static LicenseStatus GetStatus(IAppInfo app)
        {
            if (app == null)
                throw new ArgumentNullException(nameof(app));
            return LicenseStatus.Unlicensed;
        }

        public static ActivationResult Activate(LicenseInfo license)
        {
            if (license == null)
                throw new ArgumentNullException(nameof(license));
            return new ActivationResult { Success = false, Message = RefusedMessage };
        }

        public static bool IsUnlocked(string feature) => false;
    }

    /// <summary>The page an app's activation screen derives from; activation is always refused.</summary>
    public class ActivatePageBase : System.Web.UI.Page
    {
        public ActivatePageBase(AppInfo appInfo)
        {
            AppInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        }

        protected AppInfo AppInfo { get; }

        /// <summary>The reason of the last refusal, for the page to show.</summary>
        protected string ActivationMessage { get; private set; }

        protected bool Activate(LicenseInfo license)
        {
            var result = LicenseStore.Activate(license);
            ActivationMessage = result.Message;
            return result.Success;
        }
    }
}

namespace PlantAnApp.Licensing
{
    /// <summary>A feature behind a licence; it never unlocks here.</summary>
    public abstract class FeatureLock
    {
        public virtual string FeatureName => GetType().FullName;

        public bool IsUnlocked => SelteRo.Common.Licensing.v3.LicenseStore.IsUnlocked(FeatureName);
    }
}

namespace PlantAnApp.Licensing.Model
{
    public enum FeatureType
    {
        FeatureFlag,
        Package
    }

    public class Feature
    {
        public FeatureType Name { get; set; }
        public string Value { get; set; }
    }
}
