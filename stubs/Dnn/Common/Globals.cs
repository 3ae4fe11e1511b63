// Stand-in for DNN's DotNetNuke.Common.Globals: the site's paths and state, set by the host at start.
using System;
using System.Web.Hosting;

namespace DotNetNuke.Common
{
    public static partial class Globals
    {
        private static string applicationMapPath;

        /// <summary>The site's folder on disk, without a trailing separator.</summary>
        public static string ApplicationMapPath
        {
            get => applicationMapPath ?? (HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\');
            set => applicationMapPath = value?.TrimEnd('/', '\\');
        }

        /// <summary>The site's root service provider, published by the host after the startups ran.</summary>
        public static IServiceProvider DependencyProvider { get; set; }
    }
}
