using static DotNetNuke.Web.Client.FileOrder;
using System.Web.UI;
using SelteRo.Common;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// ClientDependency settings used when building composite script and style URLs.
    /// </summary>
    public interface IClientDependencyService
    {
        /// <summary>
        /// Settable, so a change here moves the handler path for every URL built afterwards.
        /// </summary>
        string CompositeFileHandlerPath { get; set; }

        ICompositeFileProcessingProvider DefaultCompositeFileProcessingProvider { get; }

        IFileMapProvider DefaultFileMapProvider { get; }
    }

    /// <summary>
    /// Handles real and virtual files (composite) in js includes, css includes, initialize jquery, etc
    /// </summary>
    public interface IClientResourceService
    {
        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .js file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        void RegisterScript(Page page, string filePath);

        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .js file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        /// <param name="priority">Specifies in which order to append a file</param>
        void RegisterScript(Page page, string filePath, Js priority);

        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .js file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        /// <param name="provider">A Clientdependency provider to use when forcing the file. e.g. DnnBodyProvider</param>
        void RegisterScript(Page page, string filePath, ClientResourceProvider provider);

        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .js file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        /// <param name="priority">Specifies in which order to append a file</param>
        /// <param name="provider">A Clientdependency provider to use when forcing the file. e.g. DnnBodyProvider</param>
        void RegisterScript(Page page, string filePath, Js priority, ClientResourceProvider provider);

        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .css file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        void RegisterStylesheet(Page page, string filePath);

        /// <summary>
        /// This will enqueue a file for inclusion in the <head> tag of an html document.
        /// If the filepath points to a .css file, the file will be awailable for use in
        /// the html head.
        /// </summary>
        /// <param name="filePath">An absolute or relative file path</param>
        /// <param name="priority">Specifies in which order to append a file</param>
        void RegisterStylesheet(Page page, string filePath, Css priority);

        /// <summary>
        /// Registers a block of html script to inline in page output when rendering takes place
        /// </summary>
        /// <param name="scriptContent">The script content</param>
        void RegisterScriptBlock(Page page, string scriptContent);

        /// <summary>
        /// Registers a block of html script to inline in page output when rendering takes place
        /// </summary>
        /// <param name="scriptKey">A unique scriptKey to allow multiple script injections</param>
        /// <param name="scriptContent">The script content</param>
        void RegisterScriptBlock(Page page, string scriptKey, string scriptContent);

        /// <summary>
        /// Registers a block of html script to inline in page output when rendering takes place
        /// The script will be included within document.ready function.
        /// </summary>
        /// <param name="scriptKey">A unique scriptKey to allow multiple script injections</param>
        /// <param name="scriptContent">The script content</param>
        void RegisterScriptBlockOnReady(Page page, string scriptKey, string scriptContent);

        /// <summary>
        /// Registers a block in the HTML head
        /// </summary>
        /// <param name="scriptContent">The script content</param>
        void RegisterHeadScriptBlock(Page page, string scriptContent);

        /// <summary>
        /// Registers a block in the HTML head
        /// </summary>
        /// <param name="scriptContent">The script content</param>
        void RegisterHeadScriptBlock(Page page, string scriptKey, string scriptContent);

        /// <summary>
        /// Request that jQuery be injected onto the page without requireing an instantiation of the plugin/action
        /// </summary>
        void RequestJQueryRegistration();

        /// <summary>
        /// Resolves path against the given app, so the same relative path gives different files in
        /// different apps.
        /// </summary>
        void RegisterCss(Page page, AppInfo app, string path);

        /// <summary>
        /// Resolves path against the given app; with no id, the same file cannot be told apart from
        /// other registrations of it.
        /// </summary>
        void RegisterJs(Page page, AppInfo app, string path);

        /// <summary>
        /// id lets a later registration with the same id be recognised as the same script.
        /// </summary>
        void RegisterJs(Page page, AppInfo app, string id, string path);

        /// <summary>
        /// provider is a name here; the next overload takes the provider value itself.
        /// </summary>
        void RegisterJs(Page page, AppInfo app, string id, string path, string provider);

        /// <summary>
        /// Same as the string overload, but takes a ClientResourceProvider value in place of a
        /// name.
        /// </summary>
        void RegisterJs(Page page, AppInfo app, string id, string path, ClientResourceProvider provider);

        /// <summary>
        /// htmlAttributes is extra markup for the script tag, so it must be valid attribute text.
        /// </summary>
        void RegisterScript(Page page, string filePath, ClientResourceProvider provider, string htmlAttributes);

        /// <summary>
        /// Clear the cache of file exists
        /// </summary>
        /// <param name="relativePath"></param>
        void ClearFileExistsCache(string relativePath);
    }

    /// <summary>
    /// Supplies the URL format used for path-based composite file links.
    /// </summary>
    public interface ICompositeFileProcessingProvider
    {
        /// <summary>
        /// A format string that is filled with values when each composite URL is built.
        /// </summary>
        string PathBasedUrlFormat { get; }
    }
}
