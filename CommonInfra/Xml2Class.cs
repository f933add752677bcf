// CommonInfra.Xml2Class: the in-house XML-to-object helper that no folder holds, written from its
// callers (MX reports): XmlSerializer over the class, null when the text does not parse.
using System.IO;
using System.Xml.Serialization;

namespace CommonInfra
{
    public class Xml2Class<T> where T : class
    {
        public static T CreateFromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            try
            {
                using (var reader = new StringReader(xml))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch
            {
                return null;
            }
        }
    }
}
