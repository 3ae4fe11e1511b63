using DotNetNuke.Abstractions.Logging;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Writes entries to the DNN event log.
    /// </summary>
    public interface IEventLogService : IEventLogger
    {
    }
}
