/*
 * Keeps the id, type code and amount of the last purchase or refund in a key-value store scoped to
 * the plugin id, so they can be read back after the call ends.
 */
using MelveDex.Core;
using MelveDex.Domain;


namespace MelveDex.Plugin.EFTPosNZ
{
    public class LocalStore
    {
        private readonly IKeyValueStoreService keyValueStoreService;
        public LocalStore(string pluginId)
        {
            keyValueStoreService = new KeyValueStoreService(pluginId);
        }

        /// <summary>
        /// Save info about the last transaction
        /// </summary>
        /// <param name="id"></param>
        /// <param name="transType"></param>
        /// <param name="amount"></param>
        public void SaveLastTransaction(string id, string transType, string amount)
        {
            LastTransactionId = id;
            LastTransactionType = transType;
            LastTransactionAmount = amount;
        }

        /// <summary>
        /// Each getter reads the store and returns an empty string when the key is absent. Each
        /// setter writes straight through, with no caching in this class.
        /// </summary>
        public string LastTransactionId
        {
            get
            {
                // Stored under the key LastSessionId; changing this key would lose access to
                // previously saved ids.
                return keyValueStoreService.GetString("LastSessionId", "");
            }

            set
            {
                keyValueStoreService.AddOrUpdateString("LastSessionId", value);
            }
        }

        public string LastTransactionType
        {
            get
            {
                return keyValueStoreService.GetString("LastTransType", "");
            }

            set
            {
                keyValueStoreService.AddOrUpdateString("LastTransType", value);
            }
        }

        /// <summary>
        /// Holds the amount as text so GetLastTransactionAsync can convert it back to a decimal.
        /// </summary>
        public string LastTransactionAmount
        {
            get
            {
                return keyValueStoreService.GetString("LastTransAmount", "");
            }

            set
            {
                keyValueStoreService.AddOrUpdateString("LastTransAmount", value);
            }
        }
    }
}
