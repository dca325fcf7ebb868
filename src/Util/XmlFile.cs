using System;
using System.IO;
using System.Xml.Serialization;

namespace Quest.Toad.Util
{
    /// <summary>
    /// Reads and writes one object as an XML file.
    /// </summary>
    public static class XmlFile
    {
        /// <summary>
        /// The object in the file, or null where there is no file.
        /// </summary>
        public static object Load(Type type, string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using (Stream stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void Save(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream stream = File.Create(path))
            {
                new XmlSerializer(value.GetType()).Serialize(stream, value);
            }
        }
    }
}
