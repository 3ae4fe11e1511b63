/*
 * Passes schedule reads and additions straight to DNN's SchedulingProvider instance, casting the
 * returned entries to ScheduleItem.
 */
using DotNetNuke.Services.Scheduling;
using System.Collections.Generic;
using System.Linq;

namespace SelteRo.Common2.Services.Dnn
{
    public class SchedulerService : ISchedulerService
    {
        public IEnumerable<ScheduleItem> GetSchedule()
        {
            return SchedulingProvider.Instance().GetSchedule().Cast<ScheduleItem>();
        }

        public int AddSchedule(ScheduleItem scheduleItem)
        {
            return SchedulingProvider.Instance().AddSchedule(scheduleItem);
        }
    }
}
