/*
 * Implements IExceptionsService with empty bodies, so each exception passed in is dropped without
 * logging or rethrowing.
 */
using System;
using DotNetNuke.Services.Exceptions;

namespace SelteRo.Common2.Services.Dnn
{
    public class NoopExceptionsService : IExceptionsService
    {
        public void LogException(Exception ex)
        {
        }

        public void LogModuleException(ModuleLoadException ex)
        {
        }

        public void LogPageException(PageLoadException ex)
        {
        }
    }
}
