/*
 * Keeps the id of the most recent transaction in a key-value store under one fixed key. Each save
 * overwrites the previous id, and a read with nothing stored returns an empty id.
 */
namespace MelveDex.Plugin.DNA.Services
{
	using Domain;

	internal class StoreData
	{
		public StoreData()
		{
			TransactionId = string.Empty;
		}

		public string TransactionId { get; set; }
	}

	internal class StoreService : IStoreService
	{
		private readonly IKeyValueStoreService _keyValueStoreService;
		private const string LastTransactionIdKey = "last_transaction_id";

		public StoreService(IKeyValueStoreService keyValueStoreService)
		{
			_keyValueStoreService = keyValueStoreService;
		}

		public void SaveTransaction(StoreData storeData)
		{
			_keyValueStoreService.AddOrUpdateString(LastTransactionIdKey, storeData.TransactionId);
		}

		public StoreData GetLastTransaction()
		{
			return new StoreData
			{
				TransactionId = _keyValueStoreService.GetString(LastTransactionIdKey, string.Empty)
			};
		}
	}
}
