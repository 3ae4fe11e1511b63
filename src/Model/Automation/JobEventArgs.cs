using System;
using DotNetNuke.Abstractions.Users;

namespace SelteRo.Common2.Model.Automation
{
    /// <summary>
    /// Reads members that only the extended job interface has.
    /// </summary>
    public static class SchedulerJobExtensions
    {
        /// <summary>
        ///     Gets whether the automation job is a system job.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown if the extension is not found.</exception>
        public static bool GetIsSystem(this IAutomationJob job)
        {
            // Jobs that lack IAutomationJobEx cannot report the flag, so this throws instead of
            // guessing false.
            var jobEx = job as IAutomationJobEx;
            if (jobEx == null)
                throw new NotSupportedException("Please update the Automation plugin.");
            return jobEx.IsSystem;
        }
    }

    /// <summary>
    /// Build instances through AsNew, AsUpdate or AsDelete, since the constructor is private.
    /// </summary>
    public class JobEventArgs : EventArgs
    {
        /// <summary>
        /// The automation job being created, updated, or deleted.
        /// </summary>
        public IAutomationJob JobDetails { get; }

        /// <summary>
        /// The name of the job when it was loaded.
        /// </summary>
        public string InitialJobName { get; }

        /// <summary>
        /// The user who triggered the event.
        /// </summary>
        public IUserInfo CurrentUser { get; }

        private JobEventArgs(IAutomationJob job, string initialJobName, IUserInfo currentUser)
        {
            JobDetails = job;
            InitialJobName = initialJobName;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Creates a new instance for a new automation job.
        /// </summary>
        /// <param name="job">The automation job being created.</param>
        /// <param name="currentUser">The current user.</param>
        public static JobEventArgs AsNew(IAutomationJob job, IUserInfo currentUser)
        {
            // A new job has no earlier name, so InitialJobName is null for created jobs.
            return new JobEventArgs(job, null, currentUser);
        }

        /// <summary>
        /// Creates a new instance for an update to an existing automation job.
        /// </summary>
        /// <param name="job">The automation job being updated.</param>
        /// <param name="initialJobName">The name of the job when it was loaded.</param>
        /// <param name="currentUser">The current user.</param>
        public static JobEventArgs AsUpdate(IAutomationJob job, string initialJobName, IUserInfo currentUser)
        {
            return new JobEventArgs(job, initialJobName, currentUser);
        }

        /// <summary>
        /// Creates a new instance for a deletion of an existing automation job.
        /// </summary>
        /// <param name="job">The automation job being deleted.</param>
        /// <param name="currentUser">The current user.</param>
        public static JobEventArgs AsDelete(IAutomationJob job, IUserInfo currentUser)
        {
            // A deleted job keeps its current name as the initial name. Throws if job is null.
            return new JobEventArgs(job, job.Name, currentUser);
        }
    }
}
