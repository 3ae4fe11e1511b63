// Stand-in for DNN's application information (DotNetNuke.Application): the product and its upgrade state.
using System;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Common;

namespace DotNetNuke.Application
{
    public class Application : IApplicationInfo
    {
        public string Name => "DNNCORP.CE";
    }

    public class ApplicationStatusInfo : IApplicationStatusInfo
    {
        private readonly IApplicationInfo applicationInfo;

        public ApplicationStatusInfo(IApplicationInfo applicationInfo)
        {
            this.applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Taken from Globals.Status, unlike DNN, which compares database and assembly versions.
        /// </summary>
        public UpgradeStatus Status => (UpgradeStatus)(int)Globals.Status;

        public Version DatabaseVersion => Globals.DataBaseVersion;

        public string ApplicationMapPath => Globals.ApplicationMapPath;
    }
}
