/*
 * Local key/value storage with typed add-or-update and get pairs for string, int, decimal, bool
 * and ConnectionType, plus calls to clear chosen keys or everything.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Collections.Generic;

namespace MelveDex.Domain
{
    /// <summary>
    /// An interface to save/retrieve items locally
    /// </summary>
    public interface IKeyValueStoreService
    {
        bool AddOrUpdateString(string key, string val);
        /// <summary>
        /// Each getter's optional defaultValue is an empty string, 0, false or ConnectionType.Cloud
        /// unless the caller supplies one.
        /// </summary>
        string GetString(string key, string defaultValue = "");

        bool AddOrUpdateInt(string key, int val);
        int GetInt(string key, int defaultValue = 0);

        bool AddOrUpdateDecimal(string key, decimal val);
        decimal GetDecimal(string key, decimal defaultValue = 0);

        bool AddOrUpdateBool(string key, bool val);
        bool GetBool(string key, bool defaultValue = false);

        bool AddOrUpdateConnectionType(string key, ConnectionType val);
        ConnectionType GetConnectionType(string key, ConnectionType defaultValue = ConnectionType.Cloud);

        void ClearValues(List<string> key);

        void ClearAllSettings();
    }
}
