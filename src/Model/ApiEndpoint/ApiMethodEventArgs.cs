using System;
using DotNetNuke.Entities.Users;
using DotNetNuke.Web.Api;

namespace SelteRo.Common2.Model.ApiEndpoint
{
    /// <summary>
    /// Method stays settable after construction, but EventType never changes.
    /// </summary>
    public class ApiMethodEventArgs : EventArgs
    {
        public ApiMethodEventArgs(IApiMethod method, ApiMethodEventType apiMethodEventType)
        {
            Method = method;
            EventType = apiMethodEventType;
        }

        /// <summary>
        /// The api method being created, updated, or deleted.
        /// </summary>
        public IApiMethod Method { get; set; }

        /// <summary>
        /// The type of event represented by this EventArgs instance.
        /// </summary>
        public ApiMethodEventType EventType { get; }

        #region Static methods

        /// <summary>
        /// Creates a new instance for a new API.
        /// </summary>
        /// <param name="method">The api method being created.</param>
        public static ApiMethodEventArgs AsNew(IApiMethod method)
        {
            return new ApiMethodEventArgs(method, ApiMethodEventType.Created);
        }

        /// <summary>
        /// Creates a new instance for an update to an existing API.
        /// </summary>
        /// <param name="method">The api method being updated.</param>
        public static ApiMethodEventArgs AsUpdate(IApiMethod method)
        {
            return new ApiMethodEventArgs(method, ApiMethodEventType.Updated);
        }

        /// <summary>
        /// Creates a new instance for a deletion of an existing API.
        /// </summary>
        /// <param name="method">The api method being deleted.</param>
        public static ApiMethodEventArgs AsDelete(IApiMethod method)
        {
            return new ApiMethodEventArgs(method, ApiMethodEventType.Deleted);
        }

        #endregion
    }

    /// <summary>
    /// Legacy event args; construction goes through the static factories or the obsolete public
    /// constructor.
    /// </summary>
    [Obsolete("This is not in use in 1.26 and can be deleted in 1.27.")]
    public class ApiMethodModuleEventArgs : DotNetNuke.Entities.Modules.Actions.ModuleEventArgs
    {
        /// <summary>
        ///     The api method being created, updated, or deleted.
        /// </summary>
        public IApiMethod Method { get; set; }

        /// <summary>
        ///     The type of event represented by this EventArgs instance.
        /// </summary>
        public ApiMethodModuleEventType EventType { get; }


        /// <summary>
        ///     Obsolete: Use EventType instead.
        ///     Flag indicating if record is new to Dynamic API.
        /// </summary>
        [Obsolete("Use EventType instead. Not in use in 1.23.")]
        public bool IsNewApi => EventType == ApiMethodModuleEventType.Added;

        /// <summary>
        ///     Obsolete: Use AsNew or AsUpdate static instead.
        ///     Constructor.
        /// </summary>
        /// <param name="method">Api method object sending the notification.</param>
        /// <param name="isNewApi">Flag indicating if the method is new or simply updated.</param>
        [Obsolete("Not in use in 1.23.")]
        public ApiMethodModuleEventArgs(IApiMethod method, bool isNewApi)
        {
            // Unlike ApiMethodEventArgs, these args reject a null method.
            Method = method ?? throw new ArgumentNullException(nameof(method));
            // The flag maps only to Added or Updated, so Deleted needs AsDelete.
            EventType = isNewApi ? ApiMethodModuleEventType.Added : ApiMethodModuleEventType.Updated;
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="method">Api method object sending the notification.</param>
        /// <param name="eventType">The type of change..</param>
        private ApiMethodModuleEventArgs(IApiMethod method, ApiMethodModuleEventType eventType)
        {
            Method = method ?? throw new ArgumentNullException(nameof(method));
            EventType = eventType;
        }

        #region Static methods

        /// <summary>
        ///     Creates a new instance for a new API.
        /// </summary>
        /// <param name="method">Api method being created.</param>
        public static ApiMethodModuleEventArgs AsNew(IApiMethod method)
        {
            return new ApiMethodModuleEventArgs(method, ApiMethodModuleEventType.Added);
        }

        /// <summary>
        ///     Creates a new instance for an update to an existing API.
        /// </summary>
        /// <param name="method">Api method being updated.</param>
        public static ApiMethodModuleEventArgs AsUpdate(IApiMethod method)
        {
            return new ApiMethodModuleEventArgs(method, ApiMethodModuleEventType.Updated);
        }

        /// <summary>
        ///     Creates a new instance for a deletion of an existing API.
        /// </summary>
        /// <param name="method">Api method being deleted.</param>
        public static ApiMethodModuleEventArgs AsDelete(IApiMethod method)
        {
            return new ApiMethodModuleEventArgs(method, ApiMethodModuleEventType.Deleted);
        }

        #endregion
    }
}
