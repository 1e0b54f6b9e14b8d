using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PlatformTools.ext
{
    /// <summary>
    /// Named values kept in an XML file: &lt;Settings&gt;&lt;key name="…"&gt;value&lt;/key&gt;…&lt;/Settings&gt;.
    /// Scalars are stored as invariant text, other objects as their XmlSerializer element, and
    /// streams as base64.
    /// </summary>
    public class XmlSettings
    {
        private const string KEY_NODE = "key";
        private const string NAME_ATTRIBUTE = "name";
        private readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();

        /// <summary>
        /// Файл настроек.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// Имя корневого узла при сохранении.
        /// </summary>
        public string RootNodeName { get; set; } = "Settings";
        /// <summary>
        /// true - настройки прочитаны из файла.
        /// </summary>
        public bool Loaded { get; private set; }

        /// <param name="load">true - read the file now, if it exists and can be read.</param>
        /// <param name="fileName">Путь к файлу настроек.</param>
        public XmlSettings(bool load, string fileName)
        {
            FileName = fileName;
            if (!load || !File.Exists(fileName))
                return;
            try
            {
                foreach (var key in XDocument.Load(fileName).Root.Elements(KEY_NODE))
                    values[(string)key.Attribute(NAME_ATTRIBUTE)] = key;
                Loaded = true;
            }
            catch (Exception)
            {
                values.Clear();
            }
        }

        /// <summary>
        /// Writes every key to FileName; a failure is thrown as InvalidOperationException.
        /// </summary>
        public void Save()
        {
            try
            {
                new XDocument(new XElement(RootNodeName, values.Values)).Save(FileName);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Нет доступа к файлу настроек: " + FileName, ex);
            }
        }

        public bool GetKeyBool(string key, bool defaultValue)
        {
            return bool.TryParse(GetKeyString(key, null), out bool result) ? result : defaultValue;
        }

        public int GetKeyInt(string key, int defaultValue)
        {
            return int.TryParse(GetKeyString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        public string GetKeyString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out XElement node) ? node.Value : defaultValue;
        }

        /// <summary>
        /// Stores a value under the key; null removes the key.
        /// </summary>
        public void SetKeyValue(string key, object value)
        {
            if (value == null)
            {
                values.Remove(key);
                return;
            }
            var node = new XElement(KEY_NODE, new XAttribute(NAME_ATTRIBUTE, key));
            if (value is IConvertible)
                node.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            else
            {
                var document = new XDocument();
                using (var writer = document.CreateWriter())
                    new XmlSerializer(value.GetType()).Serialize(writer, value);
                node.Add(document.Root);
            }
            values[key] = node;
        }

        /// <summary>
        /// Returns the object stored by SetKeyValue, or default(T) when the key is missing.
        /// </summary>
        public T DeserializeObject<T>(string key)
        {
            if (!values.TryGetValue(key, out XElement node) || !node.HasElements)
                return default(T);
            return (T)new XmlSerializer(typeof(T)).Deserialize(node.Elements().First().CreateReader());
        }

        /// <summary>
        /// The bytes last written to the key through GetKeyWriteStream; empty when there are none.
        /// </summary>
        public Stream GetKeyReadStream(string key)
        {
            return new MemoryStream(Convert.FromBase64String(GetKeyString(key, string.Empty)), false);
        }

        /// <summary>
        /// A stream whose bytes are stored under the key when it is closed.
        /// </summary>
        public Stream GetKeyWriteStream(string key)
        {
            return new KeyWriteStream(this, key);
        }

        private sealed class KeyWriteStream : MemoryStream
        {
            private readonly XmlSettings owner;
            private readonly string key;

            public KeyWriteStream(XmlSettings owner, string key)
            {
                this.owner = owner;
                this.key = key;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && CanRead)
                    owner.SetKeyValue(key, Convert.ToBase64String(ToArray()));
                base.Dispose(disposing);
            }
        }
    }
}
