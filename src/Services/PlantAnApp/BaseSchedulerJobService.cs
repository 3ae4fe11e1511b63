/*
 * Pairs an abstract base for ISchedulerJobService with a null subclass. ExportJob, GetJobs and
 * ImportJob are abstract. Namespace change, delete, run, system import and system listing are
 * virtual and throw NotImplementedException. NullSchedulerJobService implements the abstract three
 * by throwing too, so each of its members throws.
 */
using SelteRo.Common2.Model.Automation;
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public class NullSchedulerJobService : BaseSchedulerJobService
    {
        public override object ExportJob(int jobId)
        {
            throw new NotImplementedException();
        }

        public override List<IAutomationJob> GetJobs()
        {
            throw new NotImplementedException();
        }

        public override void ImportJob(int portalId, string jobContent)
        {
            throw new NotImplementedException();
        }
    }

    public abstract class BaseSchedulerJobService : ISchedulerJobService
    {
        public abstract object ExportJob(int jobId);

        public abstract List<IAutomationJob> GetJobs();

        public abstract void ImportJob(int portalId, string jobContent);

        public virtual void ChangeJobNamespace(int jobId, int namespaceId)
        {
            throw new NotImplementedException();
        }

        public virtual void DeleteJob(int jobId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Running a job takes its Guid global id, whereas ChangeJobNamespace and DeleteJob take
        /// the int jobId.
        /// </summary>
        public virtual void RunJob(Guid jobGlobalId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// System import takes a portal id and a list of full file paths. The base ignores both and
        /// throws.
        /// </summary>
        public virtual void ImportSystemJobs(int portalId, List<string> fullFilePaths)
        {
            throw new NotImplementedException();
        }

        public virtual IEnumerable<IAutomationJob> GetSystemJobs()
        {
            throw new NotImplementedException();
        }
    }
}
