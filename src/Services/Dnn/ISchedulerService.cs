/*
 * Registers a DNN ScheduleItem, returning an integer result, and enumerates existing schedule
 * items.
 */
using System.Collections.Generic;
using DotNetNuke.Services.Scheduling;

namespace SelteRo.Common2.Services.Dnn
{
    public interface ISchedulerService
    {
        int AddSchedule(ScheduleItem scheduleItem);
        IEnumerable<ScheduleItem> GetSchedule();
    }
}
