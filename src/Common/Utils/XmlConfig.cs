/*
 * Reads an XML file into a new T with XmlSerializer and closes the file afterwards; T needs a
 * public parameterless constructor.
 */
using System.IO;
using System.Xml.Serialization;

namespace Platinum.Common.Utils
{
    public static class XmlConfig
    {
        public static T ParseFromXml<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
