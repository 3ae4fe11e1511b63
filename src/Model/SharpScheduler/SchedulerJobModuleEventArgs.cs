/*
 * Event data for scheduler job changes. SchedulerJobModuleEventArgs carries a job as module event
 * args, and its added, updated or deleted kind is fixed at construction. The static AsNew,
 * AsUpdate and AsDelete builders create instances, and only the update and delete builders set
 * InitialJobName. JobEventArgs is a plain read-only record of a job, its name before the change
 * and the acting user.
 */
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Users;
using System;

namespace SelteRo.Common2.Model.SharpScheduler
{
    public enum SchedulerJobModuleEventType
    {
        Added, Updated, Deleted
    }
    
    public class SchedulerJobModuleEventArgs: ModuleEventArgs
    {
        public ISchedulerJob Job { get; set; }
        public SchedulerJobModuleEventType EventType { get; }

        /// <summary>
        /// Null for added jobs. For updates the caller supplies the prior name; for deletes it is
        /// the job's current name.
        /// </summary>
        public string InitialJobName { get; private set; }

        [Obsolete("Use EventType instead. Not in use in 1.23.")]
        public bool IsNewJob => EventType == SchedulerJobModuleEventType.Added;

        [Obsolete("Not in use in 1.23.")]
        public SchedulerJobModuleEventArgs(ISchedulerJob job, bool isNewJob)
        {
            Job = job ?? throw new ArgumentNullException(nameof(job));
            // The boolean maps true to Added and false to Updated, so this path can never produce
            // Deleted and never sets InitialJobName.
            EventType = isNewJob ? SchedulerJobModuleEventType.Added : SchedulerJobModuleEventType.Updated;
        }

        private SchedulerJobModuleEventArgs(ISchedulerJob job, SchedulerJobModuleEventType eventType)
        {
            // A null job is rejected here, before any builder's initializer can read from it.
            Job = job ?? throw new ArgumentNullException(nameof(job));
            EventType = eventType;
        }

        public static SchedulerJobModuleEventArgs AsNew(ISchedulerJob job)
        {
            return new SchedulerJobModuleEventArgs(job, SchedulerJobModuleEventType.Added);
        }

        public static SchedulerJobModuleEventArgs AsUpdate(ISchedulerJob job, string initialJobName)
        {
            return new SchedulerJobModuleEventArgs(job, SchedulerJobModuleEventType.Updated) { InitialJobName = initialJobName }; 
        }

        public static SchedulerJobModuleEventArgs AsDelete(ISchedulerJob job)
        {
            // The constructor runs before this initializer, so a null job raises
            // ArgumentNullException rather than failing on job.Name.
            return new SchedulerJobModuleEventArgs(job, SchedulerJobModuleEventType.Deleted) { InitialJobName = job.Name};    
        }
        
    }

    public class JobEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the arguments as given, with no null checks, so a null user or name passes
        /// through.
        /// </summary>
        public JobEventArgs(ISchedulerJob job, string initialJobName, UserInfo currentUser)
        {
            JobDetails = job;
            InitialJobName = initialJobName;
            CurrentUser = currentUser;
        }
        public ISchedulerJob JobDetails { get; }
        public string InitialJobName { get; }

        public UserInfo CurrentUser { get; }
    }
}
