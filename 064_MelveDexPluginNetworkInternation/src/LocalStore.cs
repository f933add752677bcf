/*
 * Keeps the id of the most recent transaction in a key-value store built for the given plugin id,
 * under the key lastTransactionId.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.NetworkInternational
{
    public class LocalStore
    {
        private readonly IKeyValueStoreService keyValueStoreService;

        public LocalStore(string pluginId)
        {
            keyValueStoreService = new KeyValueStoreService(pluginId);
        }

        /// <summary>
        /// Writes through the LastTransactionId setter, so both ways of saving reach the same
        /// stored key.
        /// </summary>
        public void SaveLastTransaction(string id)
        {
            LastTransactionId = id;
        }

        public string LastTransactionId
        {
            get
            {
                return keyValueStoreService.GetString("lastTransactionId", "");
            }
            set
            {
                keyValueStoreService.AddOrUpdateString("lastTransactionId", value);
            }
        }
    }
}
