/*
 * Converts XML config files in a folder into JSON files beside them or in a subfolder.
 * GetXmlConfigs lists the candidates. ConvertXmlConfig backs each one up, reads its definitions,
 * writes them as JSON and then deletes the XML file.
 */
namespace SelteRo.Common2.Services.Config
{
    using SelteRo.Common.ConfigFolder;
    using SelteRo.Common2.Serialization;
    using SelteRo.Common2.Services.IO;
    using SelteRo.Common2.Services.Serialization;
    using System.Collections.Generic;
    using System.Linq;

    public class XmlConfigMigrator : IXmlConfigMigrator
    {
        private readonly IOService ioService;
        private readonly IJsonService jsonService;

        public XmlConfigMigrator(IOService ioService, IJsonService jsonService)
        {
            this.ioService = ioService;
            this.jsonService = jsonService;
        }

        public List<string> GetXmlConfigs(string configFolderPath)
        {
            // Output files end in ".json.config", so they are excluded here and a second run does
            // not pick them up again.
            return ioService.GetFiles(configFolderPath, filePath => filePath.EndsWith(".config") && !filePath.EndsWith(".json.config")).ToList();
        }

        public void ConvertXmlConfig<TDef>(string filePath, string saveSubdirectory = null) where TDef : new()
        {
            var configDef = new ConfigFolder<TDef>(null, null).ReadFile(filePath, null, "Id,Name");
            var filename = this.ioService.GetFileName(filePath);
            var folderpath = ioService.GetFolderPath(filePath);

            // Backup the xml config to the subfolder called 'backup_xml_migration'
            this.ioService.CopyFile(filePath, this.ioService.CombinePaths(new string[] { folderpath, "backup_xml_migration", filename }), true, true);

            // A file with no definitions is deleted without any JSON being written; the backup
            // copy remains.
            if (!configDef.Any())
            {
                this.ioService.DeleteFile(filePath);
                return;
            }

            if (!string.IsNullOrWhiteSpace(saveSubdirectory))
            {
                folderpath = this.ioService.CombinePaths(new string[] { folderpath, saveSubdirectory });
                this.ioService.CreateFolder(folderpath);
            }
            
            // Only the values are written, without their keys, and null properties are left out.
            var migratedJsonSnippets = this.jsonService.SerializeObject(configDef.Values, new SerializationOptions
            {
                IgnoreNullValues = true
            });

            // For example "actions.config" becomes "actions.json.config".
            var migratedJsonFilePath = this.ioService.CombinePaths(new string[] { folderpath, filename.Replace(".config", ".json.config") });

            this.ioService.WriteFile(migratedJsonFilePath, migratedJsonSnippets);
            // The XML file is deleted only after the JSON write, so a failed write leaves it in
            // place.
            this.ioService.DeleteFile(filePath);
        }
    }
}
