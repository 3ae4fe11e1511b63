/*
 * Gets or creates a portal's default search behavior and initializes it.
 */
namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface ISearchBoostIntegrator
    {
        int GetOrCreateDefaultBehavior(int portalId);
        void InitDefaultBehavior(int portalId);
    }
}
