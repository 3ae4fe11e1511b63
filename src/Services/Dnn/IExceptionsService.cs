using DotNetNuke.Services.Exceptions;
using System;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// DNN Page Exceptions service
    /// </summary>
    public interface IExceptionsService
    {
        /// <summary>
        /// Logs an exception
        /// </summary>
        /// <param name="ex"></param>
        void LogException(Exception ex);

        /// <summary>
        /// Logs an exception that occured when loading a control/module
        /// </summary>
        /// <param name="ex"></param>
        void LogModuleException(ModuleLoadException ex);

        /// <summary>
        /// Logs an exception that occured when loading a page
        /// </summary>
        /// <param name="ex"></param>
        void LogPageException(PageLoadException ex);
    }
}
