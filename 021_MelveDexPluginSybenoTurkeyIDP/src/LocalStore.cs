/*
 * Persists the id of the most recent transaction under the key "lastTransactionId" in a key-value
 * store named after the plugin. Reading before any save yields an empty string.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP
{
    using MelveDex.Core;
    using MelveDex.Domain;

    public class LocalStore
    {
        private readonly IKeyValueStoreService keyValueStoreService;

        public LocalStore(string pluginId)
        {
            keyValueStoreService = new KeyValueStoreService(pluginId);
        }

        public void SaveLastTransaction(string id)
        {
            LastTransactionId = id;
        }

        public string LastTransactionId
        {
            get => keyValueStoreService.GetString("lastTransactionId", "");
            set => keyValueStoreService.AddOrUpdateString("lastTransactionId", value);
        }
    }
}
