/*
 * Sends every exception kind to DNN's Exceptions.LogException; the three methods differ only in
 * the parameter type they accept.
 */
using System;
using DotNetNuke.Services.Exceptions;

namespace SelteRo.Common2.Services.Dnn
{
    public class ExceptionsService : IExceptionsService
    {
        public void LogException(Exception ex)
        {
            Exceptions.LogException(ex);
        }

        public void LogModuleException(ModuleLoadException ex)
        {
            Exceptions.LogException(ex);
        }

        public void LogPageException(PageLoadException ex)
        {
            Exceptions.LogException(ex);
        }
    }
}
