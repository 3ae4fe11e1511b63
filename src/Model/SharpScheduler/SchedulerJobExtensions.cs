using System;

namespace SelteRo.Common2.Model.SharpScheduler
{
    public static class SchedulerJobExtensions
    {
        /// <summary>
        /// This method is marked as obsolete in v1.21. It behaves no different than calling
        /// <see cref="ISchedulerJob.ApiId"/>. However, it will be removed entirely in v1.23.
        /// </summary>
        [Obsolete("Marked in 1.21, not in use in 1.22. Will be removed in 1.23.")]
        public static string GetApiId(this ISchedulerJob job)
        {
            return job.ApiId;
        }

        /// <summary>
        /// Only jobs that also implement ISchedulerJobEx carry a namespace id. Any other job throws
        /// NotSupportedException instead of returning a default value.
        /// </summary>
        public static int GetNamespaceId(this ISchedulerJob job)
        {
            if (job is ISchedulerJobEx ex)
            {
                return ex.NamespaceId;
            }

            throw new NotSupportedException($"The job was of unexpected type {job.GetType().FullName}. Expected: {typeof(ISchedulerJobEx).FullName}.");
        }

        /// <summary>
        /// Same rule as GetNamespaceId. Jobs without ISchedulerJobEx cannot supply a GlobalId.
        /// </summary>
        public static Guid GetGlobalId(this ISchedulerJob job)
        {
            if (job is ISchedulerJobEx ex)
            {
                return ex.GlobalId;
            }

            throw new NotSupportedException("Please update the Automation plugin.");
        }
    }
}
