/*
 * Names two scheduled system jobs, each identified by a display name and a GUID, and gathers them
 * into one list that can be iterated.
 */
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Constants
{
    public class SystemJobEntry
    {
        public SystemJobEntry(string name, Guid globalId)
        {
            Name = name;
            GlobalId = globalId;
        }

        public string Name { get; private set; }
        public Guid GlobalId { get; private set; }
    }

    public class SystemJobsConstants
    {
        public static readonly SystemJobEntry GetAppBuilderUpdatesJob = new SystemJobEntry("Get App Builder Updates", new Guid("ea52c63a-7871-45a3-bd79-d947e6d036f1"));
        public static readonly SystemJobEntry FetchGuidesJob = new SystemJobEntry("Fetch Guides", new Guid("b98955a0-71da-4d07-81b7-9d9133eaff7f"));

        /// <summary>
        /// Static field initializers run in textual order, so both entries above already exist when
        /// this list is built; an entry declared below the list would appear here as null.
        /// </summary>
        public static readonly List<SystemJobEntry> SystemJobs = new List<SystemJobEntry>()
        {
            GetAppBuilderUpdatesJob,
            FetchGuidesJob
        };
    }
}
