/*
 * Lists, exports, imports, deletes and runs automation jobs, moves a job between namespaces, and
 * imports or lists system jobs; export, move and delete take an int job ID, while RunJob takes a
 * Guid.
 */
using SelteRo.Common2.Model.Automation;
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface ISchedulerJobService
    {
        object ExportJob(int jobId);
        List<IAutomationJob> GetJobs();
        void ChangeJobNamespace(int jobId, int namespaceId);
        void ImportJob(int portalId, string jobContent);
        void DeleteJob(int jobId);
        void RunJob(Guid jobGlobalId);
        void ImportSystemJobs(int portalId, List<string> fullFilePaths);
        IEnumerable<IAutomationJob> GetSystemJobs();
    }
}
