using DotNetNuke.Entities.Tabs;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// The modules placed on DNN pages.
    /// </summary>
    public interface ITabModulesService : ITabModulesController
    {
    }
}
