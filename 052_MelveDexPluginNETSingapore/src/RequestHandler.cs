/*
 * Builds the raw byte requests sent to the payment terminal, choosing the OCBC or NETS message
 * format for each request. Each create method validates the request, builds the request object,
 * and logs it twice: once through its ToString and once as its ASCII bytes with NULs removed. Any
 * failure is logged as FATAL and rethrown as an EFTException. Purchase, refund and void also
 * record in the key-value store which bank handled the last transaction and, for OCBC, recovery
 * data. CreateGetLastTransactionRequest reads both values back, so it relies on one of those calls
 * having run earlier.
 */
namespace MelveDex.Plugin.NETSingapore
{
    using System;

    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Plugin.NETSingapore.OCBC;

    internal class RequestHandler
    {
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Persisted values written here are read back by CreateGetLastTransactionRequest. A
        /// "LastTransactionBankType" of 1 is read as OCBC, and any other value as NETS.
        /// </summary>
        private MelveDex.Domain.IKeyValueStoreService _keyValueStore;
        private IValidation _validator;
        /// <summary>
        /// Read once at construction, so a settings change made later is not seen by this instance.
        /// </summary>
        private readonly bool _isSerialCommunication;

        public RequestHandler(
            PluginLogger pluginLogger,
            IKeyValueStoreService keyValueStore,
            ISettingsService settingsService
        )
        {
            _pluginLogger = pluginLogger;
            _keyValueStore = keyValueStore;
            _validator = new Validation(pluginLogger);

            _isSerialCommunication = SettingsHelper.IsSerialCommunication(settingsService);
        }

        public byte[] CreatePurchaseRequest(
            PurchaseRequest request
        )
        {
            try
            {
                // Validation runs inside the try block, so its exceptions, including any
                // EFTException, are replaced by the generic Unknown error in the catch below.
                _validator.ValidateTransactionId(request);

                byte[] byteRequest;
                // The bank is chosen from the request's AdditionalData by Constants.GetBankType.
                var bankToUse = Constants.GetBankType(request.AdditionalData);

                if (bankToUse == Constants.BankType.OCBC)
                {
                    var ocbcRequest = new OCBCRequest(request);
                    byteRequest = ocbcRequest.Bytes;

                    // Stores the recovery string so that a later last-transaction call can rebuild
                    // an OCBC enquiry. On the NETS path this key is not updated, so older OCBC
                    // data stays in the store while the bank type switches.
                    _keyValueStore.AddOrUpdateString("LastOCBCTransactionData", ocbcRequest.GetRecoveryData());
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + ocbcRequest);
                }
                else
                {
                    var netsRequest = new NETSRequest(request, _isSerialCommunication);
                    byteRequest = netsRequest.Bytes;

                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                }

                // Stores the enum's integer value, whereas refund and void write the literals 1
                // and 0. CreateGetLastTransactionRequest compares the stored value with 1.
                _keyValueStore.AddOrUpdateInt("LastTransactionBankType", (int)bankToUse);

                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                // The original exception appears only in the log; callers always see Unknown with
                // the same message.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        public byte[] CreateRefundRequest(
            RefundRequest request
        )
        {
            try
            {
                _validator.ValidateTransactionId(request);
                // Refunds get an extra validation step after the transaction id check, and both
                // steps run before any store writes.
                _validator.ValidateRefundRequest(request);

                byte[] byteRequest;
                if (Constants.GetBankType(request.AdditionalData) == Constants.BankType.OCBC)
                {
                    var ocbcRequest = new OCBCRequest(request);
                    byteRequest = ocbcRequest.Bytes;

                    // Save identification for Last Transaction use by OCBC banks.
                    _keyValueStore.AddOrUpdateInt("LastTransactionBankType", 1);
                    _keyValueStore.AddOrUpdateString("LastOCBCTransactionData", ocbcRequest.GetRecoveryData());

                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + ocbcRequest);
                }
                else
                {
                    var netsRequest = new NETSRequest(request, _isSerialCommunication);
                    byteRequest = netsRequest.Bytes;

                    // Save identification for Last Transaction use by NETS banks.
                    _keyValueStore.AddOrUpdateInt("LastTransactionBankType", 0);
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                }

                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        public byte[] CreateVoidRequest(
            VoidRequest request
        )
        {
            try
            {
                _validator.ValidateTransactionId(request);
                // Voids get their own validation, which likewise runs before the bank type or
                // recovery data is written.
                _validator.ValidateVoidRequest(request);

                byte[] byteRequest;

                if (Constants.GetBankType(request.AdditionalData) == Constants.BankType.OCBC)
                {
                    var ocbcRequest = new OCBCRequest(request);
                    byteRequest = ocbcRequest.Bytes;

                    // Save identification for Last Transaction use by OCBC banks.
                    _keyValueStore.AddOrUpdateInt("LastTransactionBankType", 1);
                    _keyValueStore.AddOrUpdateString("LastOCBCTransactionData", ocbcRequest.GetRecoveryData());

                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + ocbcRequest);
                }
                else
                {
                    var netsRequest = new NETSRequest(request, _isSerialCommunication);
                    byteRequest = netsRequest.Bytes;

                    // Save identification for Last Transaction use by NETS banks.
                    _keyValueStore.AddOrUpdateInt("LastTransactionBankType", 0);
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                }

                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        /// <summary>
        /// Settlement needs no request data and changes nothing in the store, so the
        /// last-transaction type stays as it was.
        /// </summary>
        public byte[] CreateNETSSettlementRequest()
        {
            try
            {
                var netsRequest = new NETSRequest(ReceiptType.ZReport, _isSerialCommunication);
                var byteRequest = netsRequest.Bytes;
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        /// <summary>
        /// Only NETS gets a pre-settlement builder here; OCBCResponse answers an XReport with a
        /// fixed "Not available" receipt.
        /// </summary>
        public byte[] CreateNETSPreSettlementRequest()
        {
            try
            {
                var netsRequest = new NETSRequest(ReceiptType.XReport, _isSerialCommunication);
                var byteRequest = netsRequest.Bytes;
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        /// <summary>
        /// The OCBC settlement request is built from the receipt type alone and leaves the stored
        /// last-transaction data unchanged.
        /// </summary>
        public byte[] CreateOCBCSettlementRequest()
        {
            try
            {
                var ocbcRequest = new OCBCRequest(ReceiptType.ZReport);
                var byteRequest = ocbcRequest.Bytes;
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + ocbcRequest);
                _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                return byteRequest;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }

        public byte[] CreateGetLastTransactionRequest()
        {
            try
            {
                byte[] byteRequest;
                // The stored value defaults to 0 when nothing has been saved, which takes the NETS
                // path.
                if (_keyValueStore.GetInt("LastTransactionBankType", 0) == 1)
                {
                    // An empty default string splits into one item, which fails the four-item
                    // check and raises TransactionNotFound.
                    var transactionData = _keyValueStore.GetString("LastOCBCTransactionData", "");
                    var dataItems = transactionData.Split(',');
                    // [0]  "OCBC"
                    // [1]  $"{request.TransactionId.PadRight(17)}"
                    // [2]  $"{request.AmountBreakdown.TotalAmount.ToString("0.00").PadLeft(12, '0')}"
                    // [3]  $"{SingaporeISOConstants.IsoCurrencyToCurrencyCode[request.AmountBreakdown.CurrencyCode]}"
                    if (dataItems.Length != 4)
                    {
                        _pluginLogger.Log(LoggingLevel.FATAL, "Recovery data missing or corrupted. Recovery data={" + transactionData + "}");
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Could not get last transaction");
                    }

                    var ocbcRequest = new OCBCRequest(dataItems);
                    byteRequest = ocbcRequest.Bytes;
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + ocbcRequest);
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                }
                else
                {
                    // A NETS last-transaction enquiry needs only the communication mode, not any
                    // stored data.
                    var netsRequest = new NETSRequest(_isSerialCommunication);
                    byteRequest = netsRequest.Bytes;
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + netsRequest);
                    _pluginLogger.Log(LoggingLevel.INFO, "Request: " + System.Text.Encoding.ASCII.GetString(byteRequest).Replace("\0", string.Empty));
                }

                return byteRequest;
            }
            catch (EFTException)
            {
                // This clause must come before the general catch. It rethrows TransactionNotFound
                // unchanged instead of letting it be turned into Unknown.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Failed to create request: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the request");
            }
        }
    }
}
