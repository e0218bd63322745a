using System.IO;
using System.Xml.Serialization;

namespace Jallavex.Synchronization.Service.Utilities
{
    /// <summary>
    /// Reads and writes the agent's lists as XML files in the working folder.
    /// </summary>
    internal static class XmlStore
    {
        public static T Load<T>(string fileName) where T : new()
        {
            if (!File.Exists(fileName))
                return new T();
            using (var stream = File.OpenRead(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Save<T>(string fileName, T list)
        {
            using (var stream = File.Create(fileName))
                new XmlSerializer(typeof(T)).Serialize(stream, list);
        }
    }
}
