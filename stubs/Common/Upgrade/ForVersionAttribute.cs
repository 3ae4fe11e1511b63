// Stand-in for the maker's upgrade step marker (SelteRo.Common.Upgrade.ForVersionAttribute): tags a method
// as the upgrade step for a version ("*" for a step that runs on every upgrade).
using System;

namespace SelteRo.Common.Upgrade
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ForVersionAttribute : Attribute
    {
        /// <summary>The lowest version: a step for any version, and the start when no version was recorded.</summary>
        public static readonly Version AnyVersion = new Version(0, 0, 0);

        /// <summary>Above every real version.</summary>
        public static readonly Version MaxVersion = new Version(int.MaxValue, int.MaxValue, int.MaxValue);

        public ForVersionAttribute(string version)
        {
            Version = version == "*" ? AnyVersion : new Version(version);
        }

        public Version Version { get; }
    }
}
