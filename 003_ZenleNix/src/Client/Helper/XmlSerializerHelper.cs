using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZenleNix.Core.XmlHelper
{
    /// <summary>
    /// Turns an object into XML text and back, as the rule database stores a source's schedule.
    /// </summary>
    public class XmlSerializerHelper<T>
    {
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public string ToXML(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public T FromXML(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
