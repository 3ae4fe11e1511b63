/*
 * Lists XML config files in a folder and converts one file using a definition type that has a
 * parameterless constructor, optionally saving into a subdirectory.
 */
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Config
{
    public interface IXmlConfigMigrator
    {
        List<string> GetXmlConfigs(string configFolderPath);
        void ConvertXmlConfig<TDef>(string filePath, string saveSubdirectory = null) where TDef: new();
    }
}
