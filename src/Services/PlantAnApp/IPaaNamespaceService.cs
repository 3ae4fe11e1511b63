/*
 * Gets one or all namespaces and creates one, returning an int; user defaults to -1 when not
 * given.
 */
using SelteRo.Common2.Model.ElveZa;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IPaaNamespaceService
    {
        PaaNamespace Get(int namespaceId);

        List<PaaNamespace> GetAll();

        int Create(string name, string description, int user = -1);
    }
}
