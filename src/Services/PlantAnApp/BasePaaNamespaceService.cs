/*
 * Gives IPaaNamespaceService a base whose Create, Get and GetAll each throw
 * NotImplementedException. NullPaaNamespaceService adds nothing to it, so every call on that class
 * throws.
 */
using SelteRo.Common2.Model.ElveZa;
using System;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public abstract class BasePaaNamespaceService : IPaaNamespaceService
    {
        /// <summary>
        /// user defaults to -1 when a caller omits it. The base ignores all three arguments and
        /// throws.
        /// </summary>
        public virtual int Create(string name, string description, int user = -1)
        {
            throw new NotImplementedException();
        }

        public virtual PaaNamespace Get(int namespaceId)
        {
            throw new NotImplementedException();
        }

        public virtual List<PaaNamespace> GetAll()
        {
            throw new NotImplementedException();
        }
    }

    public class NullPaaNamespaceService : BasePaaNamespaceService
    {
    }
}
