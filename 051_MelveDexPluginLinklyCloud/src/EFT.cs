namespace MelveDex.Plugin.Linkly.Cloud
{
    using System;
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using MelveDex.Plugin.Linkly.Cloud.Model.Request;
    using MelveDex.Plugin.Linkly.Cloud.Model.Response;
    using System.Threading.Tasks;

    /// <inheritdoc cref="IEFT" />
    internal class EFT : IEFT, IPED, IReport, IPayFeatureFlag
    {
        /// <summary>
        /// Gets if cashback is possible to set by the POS.
        /// </summary>
        public bool IsCashbackFromPOS => true;

        /// <summary>
        /// Gets if cashback is possible to set on the Terminal.
        /// </summary>
        public bool IsCashbackOnTerminal => true;

        /// <summary>
        /// Gets if tip is possible to set by the POS.
        /// </summary>
        public bool IsTipFromPOS => false;

        /// <summary>
        /// Gets if tip is possible to set on the Terminal.
        /// </summary>
        public bool IsTipOnTerminal => true;

        /// <summary>
        /// Gets if surcharge is possible to set by the POS.
        /// </summary>
        public bool IsSurchargeFromPOS => false;

        /// <summary>
        /// Gets if tax is possible to set by the POS.
        /// </summary>
        public bool IsTaxFromPOS => false;

        /// <summary>
        /// Gets if manual card entry is possible for the POS.
        /// </summary>
        public bool IsManualEntryFromPOS => false;

        /// <summary>
        /// Gets if Mail Order Telephone Order, or MOTO, is possible for the POS.
        /// </summary>
        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// Gets if tokens are possible in responses.
        /// </summary>
        public bool IsTokenInResponse => false;

        /// <summary>
        /// Gets if tokens are possible in purchases and refunds.
        /// </summary>
        public bool IsTokenEFT => false;

        /// <summary>
        /// Gets if it's possible to do refunds that are linked to the original purchase.
        /// </summary>
        public bool IsReferencedRefund => true;

        /// <summary>
        /// Gets if it's possible to do refunds that are unlinked to the original purchase.
        /// </summary>
        public bool IsStandaloneRefund => false;

        /// <summary>
        /// Gets if the plugin is checking each product and doing a blocking request sendt to the pos. 
        /// </summary>
        public bool IsProductLevelBlocking => true;

        /// <summary>
        /// Gets if it's possible to void any transaction.
        /// </summary>
        public bool IsVoidAny => false;

        /// <summary>
        /// Gets if vouchers are possible in responses.
        /// </summary>
        public bool IsVoucher => false;

        /// <summary>
        /// Gets if the text for the receipt is possible in the response.
        /// </summary>
        public bool IsReceiptInResponse => true;

        /// <summary>
        /// Gets if its supposed to use refund instead of void.
        /// </summary>
        public bool IsVoidHandledAsRefund => true;

        /// <summary>
        /// Gets if a push to fail can be done for the POS.
        /// </summary>
        public bool IsForceFlagPossible => false;

        /// <summary>
        /// Gets if installment is shown on POS.
        /// </summary>
        public bool IsInstallmentFromPOS => false;

        /// <summary>
        /// Gets if installment is from PED.
        /// </summary>
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Event used to send information about and progress of a request.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Contains methods for communication with the terminal.
        /// </summary>
        private readonly EAManagement eaManagement;

        /// <summary>
        /// Constructor for requests.
        /// </summary>
        private readonly RequestConstructor requestConstructor;

        /// <summary>
        /// Constructor for responses.
        /// </summary>
        private readonly ResponseConstructor responseConstructor;

        /// <summary>
        /// Used for logging.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// The constructor that sets everything up when called.
        /// </summary>
        /// <param name="eaManagement"> Used to manage all the external incomming and outgoing requests. </param>
        public EFT(IEAManagement eaManagement)
        {
            // The cast below needs the concrete EAManagement because its token, key-value store,
            // settings and data access members are used directly; any other IEAManagement
            // implementation is rejected.
            if (eaManagement is EAManagement)
            {
                this.eaManagement = eaManagement as EAManagement;
                // Constructors for handling incoming and outgoing messages.
                this.requestConstructor = new RequestConstructor();
                this.responseConstructor = new ResponseConstructor();

                // The logger comes from the shared EAManagement, so this plugin's log lines go to
                // the same log service the POS set there.
                _pluginLogger = this.eaManagement.PluginLogger;
            }
            else
            {
                // _pluginLogger is never assigned on this path, so this call never logs; the
                // exception below is the only signal of the bad configuration.
                _pluginLogger?.Log(LoggingLevel.ERROR, "Unknown EA management");

                // Failing here means no EFT instance can exist with null collaborators, so the
                // other methods need no null checks on them.
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA management");
            }
        }

        /// <inheritdoc cref="IEFT.PurchaseAsync(PurchaseRequest)" />
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // Logs the call only; the full request is logged at verbose level once validation
            // starts.
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PurchaseAsync)}()");

            try
            {
                PublishProgressUpdate("Validating data");

                //Check that the request does not conatin invalid data.
                _pluginLogger.Log(LoggingLevel.TRACE, $"Purchase Request: {purchaseRequest}");
                // Validation runs before any network call, so a bad request never costs a token
                // fetch or a new serial number.
                VerifyBaseRequestData(purchaseRequest);

                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                // A fresh GUID is stored as the serial number on every purchase, and it is what
                // GetLastTransactionAsync and GetLastRawTransactionDataAsync later read back, so
                // "last" means the most recent request that reached this step, even if it then
                // failed.
                eaManagement.keyValueStoreService.AddOrUpdateString(SettingType.SerialNumber.ToString(), System.Guid.NewGuid().ToString());
                // Read back from the store instead of using the new GUID directly, so the value
                // sent is exactly the one persisted for later status lookups.
                string serialNum = eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), "");

                PublishProgressUpdate("Sending purchase request");

                // Send request and get response.
                var strRequest = requestConstructor.CreateTransactionRequest(eaManagement.settingsService, purchaseRequest, "P", serialNum, token);
                // The same serial number goes both into the request body and to the data access
                // call, so the two must stay in step.
                string strResponse = await eaManagement.dal.ProcessTransactionRequestAsync(strRequest, serialNum, token);

                PublishProgressUpdate("Received purchase response");

                // Convert response.
                TransactionResponse response = responseConstructor.TransResponseToTransactionResponse(strResponse, purchaseRequest, _pluginLogger);

                // Manually set the transaction type when the response doesn't give one.
                if (response.TransactionType == TransactionType.Unknown)
                {
                    // Set before validation, so the validator checks a purchase and not the
                    // catch-all type.
                    response.TransactionType = TransactionType.Purchase;
                }

                // Validation is checked against Purchase regardless of what the terminal reported.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (MelveDex.Domain.EngineException)
            {
                // Engine exceptions, including the EFT argument exceptions from validation, pass
                // through unchanged so callers keep their specific error codes; only other
                // failures get wrapped.
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PurchaseAsync() Exception occurred: " + e?.ToString());

                // Any other failure, such as a network or parse error, becomes a
                // CouldNotPerformAction error with the original exception kept as the inner
                // exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <inheritdoc cref="IEFT.VoidAsync(VoidRequest)" />
        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Void is not supported by Linkly. Please perform Refund.");

            // Callers are told to refund instead; this matches IsVoidHandledAsRefund being true.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported,
                "Void is not supported by Linkly. Please perform Refund.");
        }

        /// <inheritdoc cref="IEFT.RefundAsync(RefundRequest)" />
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(RefundAsync)}()");
            try
            {
                PublishProgressUpdate("Validating data");

                //Check that the request does not conatin invalid data.
                _pluginLogger.Log(LoggingLevel.TRACE, $"Refund Request: {refundRequest}");
                VerifyBaseRequestData(refundRequest);

                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                // Like a purchase, each refund replaces the stored serial number that the
                // last-transaction lookups use.
                eaManagement.keyValueStoreService.AddOrUpdateString(SettingType.SerialNumber.ToString(), System.Guid.NewGuid().ToString());
                string serialNum = eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), "");

                PublishProgressUpdate("Sending refund request");

                // Send request and get response.
                var strRequest = requestConstructor.CreateTransactionRequest(eaManagement.settingsService, refundRequest, "R", serialNum, token);
                string strResponse = await eaManagement.dal.ProcessTransactionRequestAsync(strRequest, serialNum, token);

                PublishProgressUpdate("Received refund response");

                // Convert response.
                TransactionResponse response = responseConstructor.TransResponseToTransactionResponse(strResponse, refundRequest, _pluginLogger);

                // As in PurchaseAsync, the Unknown type is replaced before validation, so the
                // validator checks a refund and not the catch-all type.
                if (response.TransactionType == TransactionType.Unknown)
                {
                    response.TransactionType = TransactionType.Refund;
                }

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "RefundAsync() Exception occurred: " + e?.ToString());

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        /// <inheritdoc cref="IEFT.GetLastTransactionAsync()" />
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(GetLastTransactionAsync)}()");

            try
            {
                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                PublishProgressUpdate("Sending get last transaction request");

                // Send request and get response.
                string strResponse = await eaManagement.dal.ProcessTransactionStatusRequestAsync(eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), ""), token, true);

                PublishProgressUpdate("Received get last transaction response");

                // Convert response.
                TransactionResponse response = responseConstructor.TransResponseToTransactionResponse(strResponse, new BaseRequest(), _pluginLogger);

                // Validated against whatever type the response carries, since the last transaction
                // may be a purchase or a refund.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetLastTransactionAsync() Exception occurred: " + e?.ToString());

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        /// <inheritdoc cref="IEFT.GetLastRawTransactionDataAsync()" />
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(GetLastRawTransactionDataAsync)}()");

            try
            {
                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                PublishProgressUpdate("Sending get last raw transaction request");

                // Send request and get response.
                string strResponse = await eaManagement.dal.ProcessTransactionStatusRequestAsync(eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), ""), token, true);

                PublishProgressUpdate("Received get last raw transaction response");

                _pluginLogger.Log(LoggingLevel.TRACE, $"GetLastRawTransaction Response: {strResponse}");

                return strResponse;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetLastRawTransactionDataAsync() Exception occurred: " + e?.ToString());

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <inheritdoc cref="IEFT.XReportAsync()" />
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                // Reports also replace the stored serial number, so a last-transaction lookup
                // after an X or Z report asks for the report's serial, not the last payment's.
                eaManagement.keyValueStoreService.AddOrUpdateString(SettingType.SerialNumber.ToString(), System.Guid.NewGuid().ToString());
                string serialNum = eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), "");

                PublishProgressUpdate("Sending pre-settlement request");

                // Send request and get response.
                var strRequest = requestConstructor.CreateSettlementRequest(eaManagement.settingsService, "P", serialNum, token);
                string strResponse = await eaManagement.dal.ProcessSettlementRequestAsync(strRequest, serialNum, token);

                PublishProgressUpdate("Received pre-settlement response");

                // Convert response.
                ReportResponse response = responseConstructor.SettlementResponseToReportResponse(strResponse, ReceiptType.XReport, _pluginLogger);

                _pluginLogger.Log(LoggingLevel.TRACE, $"XReport Response: {response}");

                return response;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetXReportAsync() Exception occurred: " + e?.ToString());

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        /// <inheritdoc cref="IEFT.ZReportAsync()" />
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            try
            {
                PublishProgressUpdate("Getting token");

                // Get token.
                string token = await eaManagement.GetTokenAsync();

                eaManagement.keyValueStoreService.AddOrUpdateString(SettingType.SerialNumber.ToString(), System.Guid.NewGuid().ToString());
                string serialNum = eaManagement.keyValueStoreService.GetString(SettingType.SerialNumber.ToString(), "");

                PublishProgressUpdate("Sending settlement request");

                // Send request and get response.
                var strRequest = requestConstructor.CreateSettlementRequest(eaManagement.settingsService, "S", serialNum, token);
                string strResponse = await eaManagement.dal.ProcessSettlementRequestAsync(strRequest, serialNum, token);

                PublishProgressUpdate("Received settlement response");

                // Convert response.
                ReportResponse response = responseConstructor.SettlementResponseToReportResponse(strResponse, ReceiptType.ZReport, _pluginLogger);

                _pluginLogger.Log(LoggingLevel.TRACE, $"ZReport Response: {response}");

                return response;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetZReportAsync() Exception occurred: " + e?.ToString());

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        /// <summary>
        /// Sends an event with progress updates.
        /// </summary>
        /// <param name="message"> Progress message. </param>
        private void PublishProgressUpdate(string message)
        {
            // The null-conditional leaves progress updates a no-op when no one has subscribed.
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Makes sure that both all parts of the amounts breakdown are inside limits.
        /// </summary>
        /// <param name="request"> Request to check amount in. </param>
        /// <exception cref="EFTArgumentException"> Thrown if parameters dosn't match expectations. </exception>
        private void VerifyBaseRequestData(BaseRequest request)
        {
            // Whitespace-only ids are rejected along with null and empty ones.
            if (string.IsNullOrWhiteSpace(request.TransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Client reference id must have value.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "Client reference id must have value.");
            }

            // Make sure that cashbackamount doesn't exceede totalamount.
            if (request.AmountBreakdown.CashbackAmount > request.AmountBreakdown.TotalAmount)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "AmountBreakdown.TotalAmount cannot be less than AmountBreakdown.CashbackAmount.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown.TotalAmount cannot be less than AmountBreakdown.CashbackAmount.");
            }

            // The total must be non-zero; cashback may be zero. Example: total 10.00 with cashback
            // 0 passes, total 0 fails.
            VerifyAmount(request.AmountBreakdown.TotalAmount, ParamName.TotalAmount, true);
            VerifyAmount(request.AmountBreakdown.CashbackAmount, ParamName.CashbackAmount, false);
        }

        /// <summary>
        /// Verify the amount inside the given decimal is within limits.
        /// </summary>
        /// <param name="amount"> Amount to check. </param>
        /// <param name="paramName"> Parameter name to check. </param>
        /// <exception cref="EFTArgumentException"> Thron if parameters dosn't match expectations. </exception>
        /// <remarks> Decimal has ~28-29 significans digits, and can therefor not in all cases tell if there is more than two decimals. </remarks>
        private void VerifyAmount(decimal amount, ParamName paramName, bool isRequired = false)
        {
            // Zero only fails when the amount is required; otherwise zero falls through to the
            // remaining checks and passes.
            if (isRequired && amount == 0.0M)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be zero.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be zero.");
            }
            else if (amount < 0.0M)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be less than zero.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be less than zero.");
            }
            else if (amount > 9999999.99M)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount is too big, can only be 7 digits.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount is too big, can only be 7 digits.");
            }
            else if (BitConverter.GetBytes(decimal.GetBits(amount)[3])[2] > 2)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount has too many decimal digits, max two.");

                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount has too many decimal digits, max two.");
            }
        }
    }
}
