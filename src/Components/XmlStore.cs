using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace LiteBlog.Components
{
    /// <summary>
    /// Reads and writes the XML files under the data path, one object a file.
    /// </summary>
    internal static class XmlStore
    {
        private static readonly object Lock = new object();

        internal static string PathOf(string name)
        {
            return Path.Combine(ConfigComp.Load().DataPath, name + ".xml");
        }

        /// <summary>
        /// Gives the default of T when the file is missing
        /// </summary>
        internal static T Load<T>(string name)
        {
            string path = PathOf(name);
            lock (Lock)
            {
                if (!File.Exists(path))
                    return default(T);
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        internal static void Save<T>(string name, T value)
        {
            string path = PathOf(name);
            lock (Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = File.Create(path))
                    new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        internal static bool Delete(string name)
        {
            string path = PathOf(name);
            lock (Lock)
            {
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
                return true;
            }
        }

        /// <summary>
        /// Turns a title or name into an id of lower-case letters, digits and dashes
        /// </summary>
        internal static string Slug(string text)
        {
            string slug = Regex.Replace((text ?? string.Empty).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
            return slug.Length > 0 ? slug : "item";
        }
    }
}
