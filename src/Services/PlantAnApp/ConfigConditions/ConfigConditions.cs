/*
 * Two condition evaluators built on the same IPlantAnAppIntegration service: one answers for the
 * whole site, the other for a given portal id.
 */
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common2.Services.PlantAnApp.ConfigConditions;

namespace SelteRo.Common2.Services.PlantAnApp.ConfigConditions
{
    public class IsPlantAnApp : IConfigFolderConditionEvaluator, IConditionEvaluator
    {
        public AppInfo AppInfo { get; set; }
        public ConditionDefinition Definition { get; set; }

        private readonly IPlantAnAppIntegration plantAnAppIntegration;

        public IsPlantAnApp(IPlantAnAppIntegration plantAnAppIntegration)
        {
            this.plantAnAppIntegration = plantAnAppIntegration;
        }

        public bool Evaluate()
        {
            // Definition must be set before Evaluate is called, because its Settings are read
            // here. InvertCheck defaults to false when absent; when true it flips the result, so a
            // site check of true yields false.
            bool swap = this.Definition.Settings.GetValue<bool>("InvertCheck", false);
            bool pass = plantAnAppIntegration.IsPlantAnAppSite();

            if (swap)
            {
                pass = !pass;
            }

            return pass;
        }
    }

    public class IsPlantAnAppPortal : IConfigFolderConditionEvaluator, IPortalConditionEvaluator
    {
        public AppInfo AppInfo { get; set; }
        public ConditionDefinition Definition { get; set; }

        private readonly IPlantAnAppIntegration plantAnAppIntegration;

        public IsPlantAnAppPortal(IPlantAnAppIntegration plantAnAppIntegration)
        {
            this.plantAnAppIntegration = plantAnAppIntegration;
        }

        /// <summary>
        /// Only asks the integration about the given portal id; no InvertCheck setting is read
        /// here.
        /// </summary>
        public bool Evaluate(int portalId)
        {
            return plantAnAppIntegration.IsAssignedPortalId(portalId);
        }
    }
}
