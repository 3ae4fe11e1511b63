/*
 * Gives IApiEndpointMethodService a base class in which only ExportMethod is abstract. Every other
 * member is virtual and throws NotImplementedException. A subclass must therefore implement
 * ExportMethod and override whichever other operations its callers actually use.
 */
using SelteRo.Common2.Model.ApiEndpoint;
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public abstract class BaseApiEndpointMethodService : IApiEndpointMethodService
    {
        public abstract object ExportMethod(IApiMethod method);

        /// <summary>
        /// GetMethods, ImportMethod and ImportMeoMethod each come in two overloads, one with a
        /// leading moduleId and one without. Overriding one overload leaves its sibling still
        /// throwing.
        /// </summary>
        public virtual List<IApiMethod> GetMethods(int moduleId)
        {
            throw new NotImplementedException();
        }

        public virtual void ImportMeoMethod(int moduleId, string methodContent)
        {
            throw new NotImplementedException();
        }

        public virtual void ImportMethod(int moduleId, string methodContent)
        {
            throw new NotImplementedException();
        }

        public virtual List<IApiMethod> GetMethods()
        {
            throw new NotImplementedException();
        }

        public virtual IApiMethod GetMethod(int methodId)
        {
            throw new NotImplementedException();
        }

        public virtual void ImportMeoMethod(string methodContent)
        {
            throw new NotImplementedException();
        }

        public virtual void ImportMethod(string methodContent)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like the rest, this throws until overridden, so changing a method's namespace fails at
        /// run time on any subclass that leaves it alone.
        /// </summary>
        public virtual void ChangeMethodNamespace(IApiMethod method, int namespaceId)
        {
            throw new NotImplementedException();
        }
    }
}
