// CommonInfra.Setting: the in-house settings file that no folder holds, written from its callers
// (MX.Models.MxParams). A named file of key/value pairs in a folder, kept in the appSettings layout
// of a .Config file; getValue falls back to the default given, setValue writes the file at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace CommonInfra
{
    /// <summary>
    /// fileLock is static, so all Setting instances in the process share one lock. Reads and writes
    /// on any file are serialized, not only those on the same file.
    /// </summary>
    public class Setting : IDisposable
    {
        private static readonly object fileLock = new object();
        private readonly string fullFileName;

        /// <summary>
        /// A rooted name with a file part, such as C:\cfg\mx.Config, is used as given and path is
        /// ignored. A bare name is joined to path, or to the executing assembly's folder when path
        /// is blank.
        /// </summary>
        public Setting(string path, string fileName)
        {
            if (fileName.IsFullFileName())
                fullFileName = fileName;
            else
            {
                if (string.IsNullOrWhiteSpace(path))
                    path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                fullFileName = Path.Combine(path, fileName);
            }
        }

        public string FullFileName { get { return fullFileName; } }

        /// <summary>
        /// Reads the whole file again on each call, so changes on disk show at once. A missing file
        /// or key yields defaultValue, but a key without a value attribute yields an empty string.
        /// </summary>
        public string getValue(string key, string defaultValue)
        {
            lock (fileLock)
            {
                Dictionary<string, string> values = Load();
                string value;
                return values.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Load, change and Save all run under one lock, so concurrent writers cannot drop each
        /// other's keys. The whole file is rewritten each time.
        /// </summary>
        public void setValue(string key, string value)
        {
            lock (fileLock)
            {
                Dictionary<string, string> values = Load();
                values[key] = value;
                Save(values);
            }
        }

        /// <summary>
        /// Takes add elements from anywhere in the document. A repeated key keeps its last value,
        /// and elements without a key are skipped.
        /// </summary>
        private Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(fullFileName))
                return values;
            XDocument doc = XDocument.Load(fullFileName);
            foreach (XElement add in doc.Descendants("add"))
            {
                string key = (string)add.Attribute("key");
                if (key != null)
                    values[key] = (string)add.Attribute("value") ?? "";
            }
            return values;
        }

        /// <summary>
        /// Writes only configuration/appSettings, so any other content in the file is lost. Null
        /// values are stored as empty strings, and a missing folder is created first.
        /// </summary>
        private void Save(Dictionary<string, string> values)
        {
            var appSettings = new XElement("appSettings");
            foreach (var pair in values)
                appSettings.Add(new XElement("add", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value ?? "")));
            string folder = Path.GetDirectoryName(fullFileName);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            new XDocument(new XElement("configuration", appSettings)).Save(fullFileName);
        }

        public void Dispose()
        {
        }
    }
}
