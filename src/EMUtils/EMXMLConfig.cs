using System.IO;
using System.Xml.Serialization;

namespace EMUtils
{
    /// <summary>
    /// Reads and writes settings objects as XML files with XmlSerializer. Errors go to the
    /// callers.
    /// </summary>
    public class EMXMLConfig
    {
        public static T ReadXMLFile<T>(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }
        public static void WriteXMLFile<T>(string path, T obj)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }
    }
}
