// Replacement for the Plugin.Settings package (CrossSettings), which no registry here serves: the
// members that Core's KeyValueStoreService calls, keeping the values in settings.json in a folder
// that CrossSettings.Folder names (default: the MELVEDEX_SETTINGS_DIR environment variable, else the
// program's folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Plugin.Settings
{
    /// <summary>
    /// Keeps every value as an invariant-culture string in one JSON dictionary file, read once when
    /// Current first builds FileSettings for the folder; each change writes the whole dictionary to
    /// a .tmp file and moves it over settings.json, and reads convert back with Convert.ChangeType.
    /// </summary>
    public interface ISettings
    {
        bool AddOrUpdateValue<T>(string key, T value);
        T GetValueOrDefault<T>(string key, T defaultValue);
        void Remove(string key);
        void Clear();
    }

    public static class CrossSettings
    {
        private static readonly object sync = new object();
        private static string folder;
        private static ISettings current;

        /// <summary>The folder of settings.json; setting it makes Current read the file there.</summary>
        public static string Folder
        {
            get => folder ?? Environment.GetEnvironmentVariable("MELVEDEX_SETTINGS_DIR") ?? AppContext.BaseDirectory;
            set { lock (sync) { folder = value; current = null; } }
        }

        public static ISettings Current
        {
            get { lock (sync) { return current ??= new FileSettings(Path.Combine(Folder, "settings.json")); } }
        }
    }

    internal class FileSettings : ISettings
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public FileSettings(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (values)
            {
                var text = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (values.TryGetValue(key, out var old) && old == text) return false;
                values[key] = text;
                Save();
                return true;
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var text) || text == null) return defaultValue;
                try { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { return defaultValue; }
            }
        }

        public void Remove(string key)
        {
            lock (values) { if (values.Remove(key)) Save(); }
        }

        public void Clear()
        {
            lock (values) { values.Clear(); Save(); }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            File.Move(temp, path, true);
        }
    }
}
