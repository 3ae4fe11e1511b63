/*
 * Adds a primary-alias lookup per portal to DNN's IPortalAliasService.
 */
using DotNetNuke.Abstractions.Portals;

namespace SelteRo.Common2.Services.Dnn
{
	public interface IPortalAliasServiceWrapper : IPortalAliasService
	{
        IPortalAliasInfo GetPortalPrimaryAlias(int portalId);
    }
}
