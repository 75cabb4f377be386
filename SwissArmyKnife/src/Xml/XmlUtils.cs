using System.IO;
using System.Xml.Serialization;

namespace SwissArmyKnife.Xml
{
    public static class XmlUtils
    {
        /// <summary>
        /// Reads an object of type <typeparamref name="T"/> from an XML file with the XmlSerializer.
        /// </summary>
        public static T DeserializeFromFile<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
