/*
 * Implements ISearchBoostIntegrator by throwing a plain Exception from both methods. The message
 * names the class and the method, so any call that reaches it fails instead of returning a
 * behavior id.
 */
using System;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public class NullSearchBoostIntegrator : ISearchBoostIntegrator
    {
        public int GetOrCreateDefaultBehavior(int portalId)
        {
            throw new Exception("[NullSearchBoostIntegrator] GetOrCreateDefaultBehavior was called.");
        }

        public void InitDefaultBehavior(int portalId)
        {
            throw new Exception("[NullSearchBoostIntegrator] InitDefaultBehavior was called.");
        }
    }
}
