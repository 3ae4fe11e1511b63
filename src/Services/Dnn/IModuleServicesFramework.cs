namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Each framework instance is tied to one moduleName.
    /// </summary>
    public interface IModuleServicesFrameworkFactory
    {
        IModuleServicesFramework Create(string moduleName);
    }

    /// <summary>
    /// The Get* methods return the service, site and MVC roots as relative or absolute URLs.
    /// </summary>
    public interface IModuleServicesFramework
    {
        /// <summary>
        /// Presents a relative URI that will work like the Page.ResolveUrl feature, relative to the root of the Module MVC
        /// </summary>
        string GetServiceRoot();

        /// <summary>
        /// Presents an absolute URI that will work like the Page.ResolveUrl feature, relative to the root of the Module MVC
        /// </summary>
        string GetAbsoluteServiceRoot();

        /// <summary>
        /// Presents an absolute URI that will work like the Page.ResolveUrl feature.
        /// </summary>
        string GetSiteRoot();

        /// <summary>
        /// Presents an absolute URI that will work like the Page.ResolveUrl feature.
        /// </summary>
        string GetAbsoluteSiteRoot();

        /// <summary>
        /// Gets the MVC root for this module.
        /// </summary>
        string GetMvcRoot();
    }
}
