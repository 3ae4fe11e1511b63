// Stand-in for DNN's Razor engine (DotNetNuke.Web.Razor.RazorEngine). DNN compiles a .cshtml script and runs it;
// this stand-in is a plain one that does not compile Razor: it writes the script file's text as it stands.
using System.IO;
using System.Web.Hosting;
using DotNetNuke.Entities.Modules;

namespace DotNetNuke.Web.Razor
{
    public class RazorEngine
    {
        private readonly string razorScriptFile;

        public RazorEngine(string razorScriptFile, ModuleInstanceContext moduleContext, string localResourceFile)
        {
            this.razorScriptFile = razorScriptFile;
        }

        public void Render<T>(TextWriter writer, T model)
        {
            var path = HostingEnvironment.MapPath(razorScriptFile) ?? razorScriptFile;
            writer.Write(File.ReadAllText(path));
        }
    }
}
