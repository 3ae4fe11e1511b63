/*
 * Picks a portal's primary alias: the first alias flagged as primary, or else the first alias
 * overall. The public method returns null unless the result is a PortalAliasInfo.
 */
using System.Linq;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common.Extensions;
using DotNetNuke.Entities.Portals;

namespace SelteRo.Common2.Services.Dnn
{
    public class PortalAliasService : PortalAliasController, IPortalAliasServiceWrapper
    {
        public new PortalAliasInfo GetPortalPrimaryAlias(int portalId)
        {
            return ((IPortalAliasServiceWrapper)this).GetPortalPrimaryAlias(portalId) as PortalAliasInfo;
        }

        IPortalAliasInfo IPortalAliasServiceWrapper.GetPortalPrimaryAlias(int portalId)
        {
            var aliases = ((IPortalAliasService)this).GetPortalAliasesByPortalId(portalId);
            // The argument to DefaultIfEmpty is evaluated first, so a portal with no aliases
            // throws InvalidOperationException.
            return aliases.Where(pa => pa.IsPrimary).DefaultIfEmpty(aliases.First()).First();
        }
    }
}
