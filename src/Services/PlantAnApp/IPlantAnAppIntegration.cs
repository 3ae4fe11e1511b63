/*
 * Answers deployment and permission questions: site type, self-registration, SSO, admin rights,
 * the reset-password tab, feature permissions, and whether a portal ID is assigned.
 */
using SelteRo.Common2.Model.ElveZa;
using DotNetNuke.Entities.Users;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IPlantAnAppIntegration
    {
        bool IsPlantAnAppSite();

        bool IsSelfRegDeployment();

        bool CanAdmin(UserInfo userInfo);

        bool IsSsoEnabled();
        
        int GetResetPasswordTabId();
        
        FeaturePermissionsCollection GetFeaturePermissions(string feature);
        
        bool IsAssignedPortalId(int portalId);
    }
}
