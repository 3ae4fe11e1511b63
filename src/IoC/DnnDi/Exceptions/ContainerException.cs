/*
 * Defines the exception for container failures, an InvalidOperationException built from a message,
 * optionally with an inner cause.
 */
using System;

namespace SelteRo.Common2.IoC.DnnDi.Exceptions
{

    public class ContainerException : InvalidOperationException
    {
        public ContainerException( string message, Exception innerException ) : base(message, innerException)
        {

        }

        public ContainerException(string message) : base(message)
        {

        }
    }
}
