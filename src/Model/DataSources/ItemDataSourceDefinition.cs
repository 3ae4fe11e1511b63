/*
 * Makes the shared item data source definition usable as a config definition from the
 * ItemDataSources folder by adding a settable file path.
 */
using System.Xml.Serialization;
using SelteRo.Common2.Model.Contracts;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using SelteRo.Common.ItemDataSources;

namespace SelteRo.Common2.Model.DataSources
{
    [ConfigFolder("ItemDataSources")]
    public class ItemDataSourceDefinition: Common.ItemDataSources.ItemDataSourceDefinition,IConfigDefinition
    {
        public string FilePath { get; set; }
    }
}
