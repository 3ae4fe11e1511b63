/*
 * The base job identity plus an optional extension carrying a namespace id and a global id, which
 * a job type implements separately.
 */
using System;
namespace SelteRo.Common2.Model.SharpScheduler
{
    public interface ISchedulerJob
    {
        int Id { get; set; } // Primary Id
        string Name { get; set; }
        string ApiId { get; set; }
    }

    public interface ISchedulerJobEx
    {
        int NamespaceId { get; set; }


        Guid GlobalId { get; set; }
    }
}
