/*
 * Exposes DNN's TabModulesController through ITabModulesService, adding no members.
 */
using DotNetNuke.Entities.Tabs;

namespace SelteRo.Common2.Services.Dnn
{
    public class TabModulesService : TabModulesController, ITabModulesService
    {
    }
}
