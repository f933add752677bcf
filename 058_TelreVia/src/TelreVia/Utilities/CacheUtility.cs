/*
 * Keeps a process-wide, string-keyed cache in memory and mirrors it to cache.json, a relative path
 * resolved against the process's current working directory. The static constructor loads the file
 * once before first use. Every SetValue rewrites the whole file, while GetValue reads only from
 * memory. Load and save failures are swallowed: an unreadable file starts an empty cache, and a
 * failed save keeps the new value in memory only.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace TelreVia.Utilities
{
    public static class CacheUtility
    {
        private const string CacheFilePath = "cache.json";
        /// <summary>
        /// Holds the live entries. After a reload from file, values are Json.NET types rather than
        /// the objects that were originally stored.
        /// </summary>
        private static Dictionary<string, object> cacheData;

        static CacheUtility()
        {
            LoadCacheFromFile();
        }

        public static void SetValue(string key, object value)
        {
            cacheData[key] = value;
            SaveCacheToFile();
        }

        public static T GetValue<T>(string key)
        {
            // Values read back from file are Json.NET types (long, string, JObject), so they are
            // converted to T; a type mismatch returns default rather than throwing.
            if (cacheData.TryGetValue(key, out object value))
            {
                // Example: an int 5 that is stored and then read back after a restart comes back
                // as long 5. It fails this test for int and goes through the JToken conversion
                // below, which yields 5.
                if (value is T valueToCastIntoT)
                {
                    return valueToCastIntoT;
                }
                if (value != null)
                {
                    try
                    {
                        return JToken.FromObject(value).ToObject<T>();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return default(T);
        }

        private static void LoadCacheFromFile()
        {
            if (File.Exists(CacheFilePath))
            {
                try
                {
                    string jsonData = File.ReadAllText(CacheFilePath);
                    cacheData = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonData);
                }
                catch (Exception ex)
                {
                    cacheData = new Dictionary<string, object>();
                    // Handle loading error gracefully
                }
            }
            else
            {
                cacheData = new Dictionary<string, object>();
            }
        }

        private static void SaveCacheToFile()
        {
            try
            {
                string jsonData = JsonConvert.SerializeObject(cacheData);
                File.WriteAllText(CacheFilePath, jsonData);
            }
            catch (Exception ex)
            {
                // Handle saving error gracefully
            }
        }
    }
}
