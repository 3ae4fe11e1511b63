using SelteRo.Common2.Model.ApiEndpoint;

namespace SelteRo.Common2.Services.PlantAnApp
{
    /// <summary>
    /// Builds one audit entry per API call: create it, fill it in, then commit.
    /// </summary>
    public interface IApiEndpointAuditService
    {
        /// <summary>
        /// Start an audit entry.
        /// </summary>
        void CreateAuditEntry(string ipAddress);

        /// <summary>
        /// Commit the audit entry.
        /// </summary>
        void CommitAuditEntry();
        
        /// <summary>
        /// Add a log to the audit log.
        /// </summary>
        void Log(eAuditLogType type, string message);

        /// <summary>
        /// Set the status code of the audit log.
        /// </summary>
        void SetStatusCode(int statusCode);

        /// <summary>
        /// Links the entry to the method being called.
        /// </summary>
        void SetMethod(IApiMethod method);

        /// <summary>
        /// Set if the call is authorized.
        /// </summary>
        void SetAuthorization(int? apiKey, int? userId);

        /// <summary>
        /// Records a failure whose cause is unknown.
        /// </summary>
        void LogUnknownFail(string message);
    }
    /// <summary>
    /// Outcome of an API call; the numeric values are explicit and should not be changed.
    /// </summary>
    public enum eAuditLogType
    {
        Unknown = 0,
        Unauthorized = 1,
        LimitReached = 2,
        Failed = 3,
        Success = 4
    }

}
