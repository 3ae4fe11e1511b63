/*
 * Defines a fixed catalog of system tokens, each identified by a namespace name, a token name and
 * a GUID. SystemTokensConstants holds one static SystemTokenEntry per token, grouped by namespace,
 * and a SystemTokens list that gathers all 22 of them. Code can therefore use a single token
 * through its field or iterate over the whole set.
 */
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Constants
{
    /// <summary>
    /// Immutable after construction: the setters are private and only the constructor assigns them,
    /// so an entry shared through a static field cannot be changed by other code.
    /// </summary>
    public class SystemTokenEntry
    {
        /// <summary>
        /// Stores its arguments without any checks, so a null name or Guid.Empty is kept exactly as
        /// given.
        /// </summary>
        public SystemTokenEntry(string namespaceName, string name, Guid globalId)
        {
            NamespaceName = namespaceName;
            Name = name;
            GlobalId = globalId;
        }

        /// <summary>
        /// NamespaceName and Name together form the readable identity, for example "PAASysUpdates"
        /// and "HotfixCount", while GlobalId gives the same token a GUID identity.
        /// </summary>
        public string NamespaceName { get; private set; }
        public string Name { get; private set; }
        public Guid GlobalId { get; private set; }
    }

    /// <summary>
    /// Each field is named NamespaceName, an underscore, then Name, taken from its own arguments;
    /// PAASysUpdates_HotfixCount, for example, holds namespace "PAASysUpdates" and name
    /// "HotfixCount". A new token follows that pattern and also needs an entry in SystemTokens to
    /// be part of the full set.
    /// </summary>
    public class SystemTokensConstants
    {
        // Namespace PAASysAutomation

        public static readonly SystemTokenEntry PAASysAutomation_JobStatusLabel = new SystemTokenEntry("PAASysAutomation", "JobStatusLabel", new Guid("F5DFE3D1-96A5-42A2-A58B-2C2975B28912"));

        // Namespace PAASysUpdates

        public static readonly SystemTokenEntry PAASysUpdates_ActualModuleVersion = new SystemTokenEntry("PAASysUpdates", "ActualModuleVersion", new Guid("BF73CDF4-F563-4670-A5E9-1251E964A91B"));
        /// <summary>
        /// Every GUID literal is parsed when the class is first initialized, so a malformed one
        /// throws FormatException at that point, which then surfaces as a
        /// TypeInitializationException on first use of any member.
        /// </summary>
        public static readonly SystemTokenEntry PAASysUpdates_AppBuilderVersion = new SystemTokenEntry("PAASysUpdates", "AppBuilderVersion", new Guid("CE932470-71E7-43AB-871F-171D22986930"));
        public static readonly SystemTokenEntry PAASysUpdates_AppInstallChecker = new SystemTokenEntry("PAASysUpdates", "AppInstallChecker", new Guid("73694D11-F06E-423F-BD97-43BA49369C43"));
        public static readonly SystemTokenEntry PAASysUpdates_ChangeLogRed = new SystemTokenEntry("PAASysUpdates", "ChangeLogRed", new Guid("4466D5A8-CB2B-4BC9-8DC8-ED903FAB2FA2"));
        public static readonly SystemTokenEntry PAASysUpdates_CheckIfAppIsDev = new SystemTokenEntry("PAASysUpdates", "CheckIfAppIsDev", new Guid("475D9330-E047-4467-B7C6-1F9A91B8FD7E"));
        public static readonly SystemTokenEntry PAASysUpdates_CurrentDNNVersion = new SystemTokenEntry("PAASysUpdates", "CurrentDNNVersion", new Guid("DD0F3726-30C8-4AF3-BFE2-C174D504F55A"));
        public static readonly SystemTokenEntry PAASysUpdates_GetHotfixHighestState = new SystemTokenEntry("PAASysUpdates", "GetHotfixHighestState", new Guid("6DAF239E-1956-4DF8-A1C1-0FA7D29831B7"));
        /// <summary>
        /// This literal is lower case while most of its neighbours are upper case. Guid parsing
        /// ignores case, so the values compare equal whichever way they are written, and ToString
        /// returns every one of them in lower case.
        /// </summary>
        public static readonly SystemTokenEntry PAASysUpdates_GetLastCheckedDate = new SystemTokenEntry("PAASysUpdates", "GetLastCheckedDate", new Guid("e680fa06-15cb-47c0-9667-9e9257b0efc9"));
        public static readonly SystemTokenEntry PAASysUpdates_GetMajorUpdate = new SystemTokenEntry("PAASysUpdates", "GetMajorUpdate", new Guid("D4BDC1CE-B4DA-4B0F-A5DE-2D386D64D878"));
        public static readonly SystemTokenEntry PAASysUpdates_GetMIDbyModuleName = new SystemTokenEntry("PAASysUpdates", "GetMIDbyModuleName", new Guid("21E498B6-5CE6-4456-8035-51CF531BE2E2"));
        public static readonly SystemTokenEntry PAASysUpdates_GetNextMajorVersion = new SystemTokenEntry("PAASysUpdates", "GetNextMajorVersion", new Guid("BBA7891C-1BFE-46A7-A919-728AF795DBB9"));
        /// <summary>
        /// The order inside a namespace is alphabetical by token name, and the list below repeats
        /// that same order.
        /// </summary>
        public static readonly SystemTokenEntry PAASysUpdates_GetUpdatesWFGUID = new SystemTokenEntry("PAASysUpdates", "GetUpdatesWFGUID", new Guid("8d0b3710-2b66-4c1d-b616-177275cb4e81"));
        public static readonly SystemTokenEntry PAASysUpdates_HotfixCount = new SystemTokenEntry("PAASysUpdates", "HotfixCount", new Guid("3a9acbe7-1500-49fd-b7e2-efbfbdb4168a"));
        public static readonly SystemTokenEntry PAASysUpdates_HotfixesBanner = new SystemTokenEntry("PAASysUpdates", "HotfixesBanner", new Guid("6C8E4498-FC04-41EC-BC25-89558D646CB7"));
        public static readonly SystemTokenEntry PAASysUpdates_HotfixesBannerToggle = new SystemTokenEntry("PAASysUpdates", "HotfixesBannerToggle", new Guid("3D664EB9-8E41-4105-86D0-9E4DFC2BABEE"));
        public static readonly SystemTokenEntry PAASysUpdates_LastVersionReleased = new SystemTokenEntry("PAASysUpdates", "LastVersionReleased", new Guid("F75A5A10-C3C2-4374-99AC-4C227C32ACA1"));
        public static readonly SystemTokenEntry PAASysUpdates_NextDNNVersion = new SystemTokenEntry("PAASysUpdates", "NextDNNVersion", new Guid("C87AA991-F8DC-4CDD-9CD9-ABD335A2ABF8"));
        public static readonly SystemTokenEntry PAASysUpdates_ReleaseVersion = new SystemTokenEntry("PAASysUpdates", "ReleaseVersion", new Guid("54A9A5B9-9CFB-4776-8931-94F96CBC82DC"));
        public static readonly SystemTokenEntry PAASysUpdates_VersionCompare = new SystemTokenEntry("PAASysUpdates", "VersionCompare", new Guid("E8B07EE5-F7B1-4317-959C-51DDF7CC651E"));
        public static readonly SystemTokenEntry PAASysUpdates_VersionConvert = new SystemTokenEntry("PAASysUpdates", "VersionConvert", new Guid("37C1313B-E36B-4B0C-8500-F594A1CCBD20"));

        // Namespace PAASysUserGuide

        public static readonly SystemTokenEntry PAASysUserGuide_GetNextEntityName = new SystemTokenEntry("PAASysUserGuide", "GetNextEntityName", new Guid("17e3273e-aaab-4c1f-a620-6ef1f09ae69b"));

        /// <summary>
        /// Static field initializers run in textual order, so every entry above already exists when
        /// this list is built; a field declared below the list would appear here as null. readonly
        /// fixes only the reference, so callers can still add or remove items in this shared list.
        /// It holds 22 entries, one for each field.
        /// </summary>
        public static readonly List<SystemTokenEntry> SystemTokens = new List<SystemTokenEntry>()
        {
            PAASysAutomation_JobStatusLabel,
            PAASysUpdates_ActualModuleVersion,
            PAASysUpdates_AppBuilderVersion,
            PAASysUpdates_AppInstallChecker,
            PAASysUpdates_ChangeLogRed,
            PAASysUpdates_CheckIfAppIsDev,
            PAASysUpdates_CurrentDNNVersion,
            PAASysUpdates_GetHotfixHighestState,
            PAASysUpdates_GetLastCheckedDate,
            PAASysUpdates_GetMajorUpdate,
            PAASysUpdates_GetMIDbyModuleName,
            PAASysUpdates_GetNextMajorVersion,
            PAASysUpdates_GetUpdatesWFGUID,
            PAASysUpdates_HotfixCount,
            PAASysUpdates_HotfixesBanner,
            PAASysUpdates_HotfixesBannerToggle,
            PAASysUpdates_LastVersionReleased,
            PAASysUpdates_NextDNNVersion,
            PAASysUpdates_ReleaseVersion,
            PAASysUpdates_VersionCompare,
            PAASysUpdates_VersionConvert,

            PAASysUserGuide_GetNextEntityName
        };
    }
}
