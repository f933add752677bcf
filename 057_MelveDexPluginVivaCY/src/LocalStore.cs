/*
 * Keeps details of the last transaction in a KeyValueStoreService created for the plugin id. Each
 * property reads or writes the store on every access, and the object holds no copy of the values.
 */
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.VivaCY
{
    public class LocalStore
    {
        private IKeyValueStoreService _keyValueStoreService;

        public LocalStore(string pluginId)
        {
            _keyValueStoreService = new KeyValueStoreService(pluginId);
        }

        /// <summary>
        /// Writes the three values through their setters, with one store call each.
        /// </summary>
        public void SaveLastTransaction(string id, string transType, string merchid)
        {
            LastTransactionId = id;
            LastTransactionType = transType;
            LastMerchantId = merchid;
        }

        /// <summary>
        /// Stored under the key LastSessionId, so renaming the key would stop existing stored
        /// values from being found. The getters pass an empty-string default.
        /// </summary>
        public string LastTransactionId
        {
            get
            {
                return _keyValueStoreService.GetString("LastSessionId", "");
            }

            set
            {
                _keyValueStoreService.AddOrUpdateString("LastSessionId", value);
            }
        }

        public string LastTransactionType
        {
            get
            {
                return _keyValueStoreService.GetString("LastTransType", "");
            }

            set
            {
                _keyValueStoreService.AddOrUpdateString("LastTransType", value);
            }
        }

        public string LastMerchantId
        {
            get
            {
                return _keyValueStoreService.GetString("LastMerchantId", "");
            }

            set
            {
                _keyValueStoreService.AddOrUpdateString("LastMerchantId", value);
            }
        }
    }
}
