/*
 * Keeps the plugin's session state in an injected key-value store: a device token, a correlation
 * ID, a poll ID and the last transaction type, each under its own fixed key. IStoreService
 * declares the operations and StoreService carries out each one as a single call on
 * IKeyValueStoreService, so nothing is held in memory and every read goes back to the store. Each
 * save overwrites any earlier value under its key.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.RapydCloudLink.Services
{
    internal interface IStoreService
    {
        void SaveDeviceToken(string deviceToken);
        string GetDeviceToken();
        void ClearDeviceToken();
        void ClearCorrelationId();
        string GetCorrelationId();
        void SaveCorrelationId(string correlationId);
        void SavePollId(string pollId);
        string GetPollId();
        TransactionType GetLastTransactionType();
        void SaveLastTransactionType(TransactionType transactionType);
    }

    internal class StoreService:IStoreService
    {
        private readonly IKeyValueStoreService _keyValueStoreService;
        /// <summary>
        /// These key names are what is actually written to the store; renaming one leaves values
        /// saved under the old name unreachable.
        /// </summary>
        private const string DEVICE_TOKEN_KEY = "device_token";
        private const string CORRELATION_ID_KEY = "correlation_id";
        private const string POLL_ID_KEY = "poll_id";
        private const string LAST_TRANSACTIONTYPE_KEY = "last_transactiontype_id";

        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        public void SaveDeviceToken(string deviceToken)
        {
            _keyValueStoreService.AddOrUpdateString(DEVICE_TOKEN_KEY, deviceToken);
        }

        public string GetDeviceToken()
        {
            // Falls back to string.Empty when the key holds nothing; the correlation and poll ID
            // getters do the same.
            return _keyValueStoreService.GetString(DEVICE_TOKEN_KEY, string.Empty);
        }

        public void ClearDeviceToken()
        {
            // Removes only the token key; the other three values stay in place.
            _keyValueStoreService.ClearValues(new List<string> { DEVICE_TOKEN_KEY });
        }

        public void SaveCorrelationId(string correlationId)
        {
            _keyValueStoreService.AddOrUpdateString(CORRELATION_ID_KEY, correlationId);
        }

        public string GetCorrelationId()
        {
            return _keyValueStoreService.GetString(CORRELATION_ID_KEY, string.Empty);
        }

        public void ClearCorrelationId()
        {
            _keyValueStoreService.ClearValues(new List<string> { CORRELATION_ID_KEY });
        }

        public void SavePollId(string pollId)
        {
            _keyValueStoreService.AddOrUpdateString(POLL_ID_KEY, pollId);
        }

        public string GetPollId()
        {
            return _keyValueStoreService.GetString(POLL_ID_KEY, string.Empty);
        }

        public void SaveLastTransactionType(TransactionType transactionType)
        {
            // Stored by enum member name, which GetLastTransactionType parses back into the same
            // member.
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTIONTYPE_KEY, transactionType.ToString());
        }

        public TransactionType GetLastTransactionType()
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException on the string.Empty
            // fallback, so calling this before any SaveLastTransactionType fails instead of
            // returning a default.
            return (TransactionType) Enum.Parse(typeof(TransactionType), _keyValueStoreService.GetString(LAST_TRANSACTIONTYPE_KEY, string.Empty));
        }
    }
}
