/*
 * Persists login and transaction state in a key-value store under fixed string keys. StoreData is
 * a plain carrier: each StoreService getter returns a new instance with only its group of fields
 * filled, and each save method writes one group. Callers must therefore read and write through the
 * method matching the fields they need. Fields outside the loaded group keep their defaults, such
 * as an empty Token.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Nepting.Services
{
    internal class StoreData
    {
        private string lastLogin;

        public StoreData()
        {
            Token = string.Empty;
        }

        public string Token { get; set; }

        public string LastLogin
        {
            get
            {
                // An unset or empty value reads as DateTime.MinValue formatted by ToString, so
                // callers parsing it get a date rather than an empty string; SaveStoreData
                // therefore writes that text when no date was set.
                return string.IsNullOrEmpty(lastLogin) ? DateTime.MinValue.ToString() : lastLogin;
            }
            set
            {
                lastLogin = value;
            }
        }

        public TransactionType TransactionType { get; set; } 
        public string RefTransactionId { get; set; }
        public string LastRequestEftAdress { get; set; }
        public string LastResponseEftAddress { get; set; }
        public string MessageType { get; set; }
    }

    internal class StoreService : IStoreService
    {
        private readonly IKeyValueStoreService _keyValueStoreService;

        /// <summary>
        /// Each constant is a separate store key; renaming one orphans the values saved under the
        /// old key.
        /// </summary>
        private const string LOGIN_TOKEN = "login_token";
        private const string LAST_LOGIN = "last_login";

        private const string LAST_TRANSACTION_NUMBER_KEY = "last_transaction_number";
        private const string TRANSACTION_TYPE_KEY = "transaction_type";
        private const string LAST_REQUEST_EFTADDRESS = "last_request_eftadress";
        private const string LAST_RESPONSE_EFTADDRESS = "last_response_eftaddress";
        private const string MESSAGE_TYPE = "message_type";


        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        public void SaveStoreData(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LOGIN_TOKEN, storeData.Token);
            _keyValueStoreService.AddOrUpdateString(LAST_LOGIN, storeData.LastLogin);
        }

        public void SaveTransactionData(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_NUMBER_KEY, storeData.RefTransactionId);
            // The enum is stored by its ToString name, which GetLastTransaction reads back with
            // Enum.TryParse.
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_TYPE_KEY, storeData.TransactionType.ToString());
        }

        public void SaveLastEftAdress(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_REQUEST_EFTADDRESS, storeData.LastRequestEftAdress);
            _keyValueStoreService.AddOrUpdateString(LAST_RESPONSE_EFTADDRESS, storeData.LastResponseEftAddress);
        }

        public void SaveMessageType(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(MESSAGE_TYPE, storeData.MessageType);
        }

        public StoreData GetStoreData()
        {
            return new StoreData
            {
                Token = _keyValueStoreService.GetString(LOGIN_TOKEN, string.Empty),
                LastLogin = _keyValueStoreService.GetString(LAST_LOGIN, string.Empty),
            };
        }

        /// <summary>
        /// Also loads MessageType, the same value that GetMessageType returns on its own.
        /// </summary>
        public StoreData GetEftAdress()
        {
            return new StoreData
            {
                LastRequestEftAdress = _keyValueStoreService.GetString(LAST_REQUEST_EFTADDRESS, string.Empty),
                LastResponseEftAddress = _keyValueStoreService.GetString(LAST_RESPONSE_EFTADDRESS, string.Empty),
                MessageType = _keyValueStoreService.GetString(MESSAGE_TYPE, string.Empty),
            };
        }

        public StoreData GetMessageType()
        {
            return new StoreData
            {
                MessageType = _keyValueStoreService.GetString(MESSAGE_TYPE, string.Empty),
            };
        }

        public StoreData GetLastTransaction()
        {
            StoreData result = new StoreData();
            result.RefTransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_NUMBER_KEY, "");
            // If the stored text is empty or not an enum name, TryParse fails and TransactionType
            // keeps its default value.
            if (Enum.TryParse(_keyValueStoreService.GetString(TRANSACTION_TYPE_KEY, ""), out TransactionType enumValue))
            {
                result.TransactionType = enumValue; 
            }
            return result;
        }
    }
}
