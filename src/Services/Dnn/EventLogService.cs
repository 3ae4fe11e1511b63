/*
 * Exposes DNN's EventLogController through IEventLogService by inheriting it without adding
 * members.
 */
using DotNetNuke.Services.Log.EventLog;

namespace SelteRo.Common2.Services.Dnn
{
    public class EventLogService : EventLogController, IEventLogService
    {
    }
}
