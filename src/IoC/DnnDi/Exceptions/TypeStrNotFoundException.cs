/*
 * Reports a requested type string that could not be matched, as a TypeLoadException with a
 * formatted message.
 */
using System;

namespace SelteRo.Common2.IoC.DnnDi.Exceptions
{
    public class TypeStrNotFoundException : TypeLoadException
    {
        /// <summary>
        /// A null format throws ArgumentNullException, while a null type string is printed as
        /// "&lt;null&gt;".
        /// </summary>
        public TypeStrNotFoundException(string format, string requestedTypeStr) : base(String.Format(format ?? throw new ArgumentNullException(nameof(format)), requestedTypeStr ?? "<null>"))
        {
        }
    }

}
