/*
 * Stores typed settings through Plugin.Settings' CrossSettings.Current, prepending the
 * constructor's prefix to every key. Instances built with different prefixes therefore read and
 * write separate entries. Each getter returns the supplied default when the prefixed key is
 * absent.
 */
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Plugin.Settings;

namespace MelveDex.Core
{
    public class KeyValueStoreService : IKeyValueStoreService
    {
        /// <summary>
        /// Prepended without a separator: prefix "A" with key "BC" gives the same stored key as
        /// prefix "AB" with key "C".
        /// </summary>
        private readonly string keyPrefix;

        public KeyValueStoreService(string keyPrefix)
        {
            this.keyPrefix = keyPrefix;
        }

        public bool AddOrUpdateString(string key, string val)
        {
            return CrossSettings.Current.AddOrUpdateValue(keyPrefix + key, val);
        }

        public string GetString(string key, string defaultValue = "")
        {
            return CrossSettings.Current.GetValueOrDefault(keyPrefix + key, defaultValue);
        }

        public bool AddOrUpdateInt(string key, int val)
        {
            return CrossSettings.Current.AddOrUpdateValue(keyPrefix + key, val);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return CrossSettings.Current.GetValueOrDefault(keyPrefix + key, defaultValue);
        }

        public bool AddOrUpdateDecimal(string key, decimal val)
        {
            return CrossSettings.Current.AddOrUpdateValue(keyPrefix + key, val);
        }

        public decimal GetDecimal(string key, decimal defaultValue = 0)
        {
            return CrossSettings.Current.GetValueOrDefault(keyPrefix + key, defaultValue);
        }

        public bool AddOrUpdateBool(string key, bool val)
        {
            return CrossSettings.Current.AddOrUpdateValue(keyPrefix + key, val);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return CrossSettings.Current.GetValueOrDefault(keyPrefix + key, defaultValue);
        }

        /// <summary>
        /// ConnectionType is stored as its int value and cast back on read, so renumbering the enum
        /// changes the meaning of values already stored.
        /// </summary>
        public bool AddOrUpdateConnectionType(string key, ConnectionType val)
        {
            return CrossSettings.Current.AddOrUpdateValue(keyPrefix + key, (int)val);
        }

        public ConnectionType GetConnectionType(string key, ConnectionType defaultValue = ConnectionType.Unknown)
        {
            // A stored int that matches no member is still cast, giving an undefined
            // ConnectionType rather than the default.
            return (ConnectionType)CrossSettings.Current.GetValueOrDefault(keyPrefix + key, (int)defaultValue);
        }

        /// <summary>
        /// Removes only the listed keys, each with this instance's prefix applied.
        /// </summary>
        public void ClearValues(List<string> keys)
        {
            foreach (var key in keys)
            {
                CrossSettings.Current.Remove(keyPrefix + key);
            }
        }

        /// <summary>
        /// Calls Clear with no prefix, so it is not limited to keys written through this instance.
        /// </summary>
        public void ClearAllSettings()
        {
            CrossSettings.Current.Clear();
        }
    }
}
