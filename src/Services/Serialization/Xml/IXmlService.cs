/*
 * Loads XmlDocuments from a file path or a string, and deserializes XML into T under a named root
 * node.
 */
using System.Xml;

namespace SelteRo.Common2.Services.Serialization.Xml
{
    public interface IXmlService
    {
        XmlDocument Load(string filePath);
        XmlDocument LoadContent(string fileContent);
        T LoadFromXml<T>(string xml, string rootNodeName);
    }
}
