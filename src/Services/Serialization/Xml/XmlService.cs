/*
 * Loads XML into an XmlDocument from either a file path or a string, through one shared reader
 * routine. It also deserializes XML text into a typed object under a caller-chosen root element
 * name.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PlantAnApp.Lib.Helpers.Serialization;

namespace SelteRo.Common2.Services.Serialization.Xml
{
    public class XmlService : IXmlService
    {
        public XmlDocument Load(string filePath)
        {
            using (var reader = new StreamReader(filePath))
                return Load(reader);
        }

        public XmlDocument LoadContent(string fileContent)
        {
            using (var reader = new StringReader(fileContent))
                return Load(reader);
        }

        private XmlDocument Load(TextReader reader)
        {
            var xdoc = new XmlDocument();
            // With no resolver on the document or the reader, external resources referenced by the
            // XML are not fetched.
            xdoc.XmlResolver = null;

            // The reader settings keep the default DtdProcessing.Prohibit, so input containing a
            // DTD makes Load throw.
            using (var xreader = XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null }))
                xdoc.Load(xreader);

            return xdoc;
        }

        public T LoadFromXml<T>(string xml, string rootNodeName)
        {
            // Null or empty input yields default(T), which is null for reference types, instead of
            // an error.
            if (string.IsNullOrEmpty(xml))
                return default(T);

            // The root override lets the outer element be named rootNodeName instead of the name
            // the type would give it.
            var serializer = XmlFactory.GetXmlSerializer(typeof(T), new XmlRootAttribute { ElementName = rootNodeName });
            using (TextReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

    }
}
