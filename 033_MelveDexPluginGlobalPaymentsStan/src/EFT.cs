using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// Default EFT class.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IPreAuth, IReport
    {
        /// <summary>
        /// The plug-in holds one connection manager and reuses its connection for every operation;
        /// each public operation opens it at the start and closes it in its finally block, so
        /// operations are not meant to overlap.
        /// </summary>
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Allows cashback to be requested in a purchase request.
        /// </summary>
        public bool IsCashbackFromPOS => true;

        /// <summary>
        /// Indicates that cashback is requested on the terminal itself.
        /// </summary>
        public bool IsCashbackOnTerminal => true;

        /// <summary>
        /// Allows a gratuity to be requested in a purchase request.
        /// </summary>
        public bool IsTipFromPOS => true;

        /// <summary>
        /// Indicates that a gratuity is requested on the terminal itself.
        /// </summary>
        public bool IsTipOnTerminal => true;

        /// <summary>
        /// Indicates if a surcharge can be added to the payment. Must be added as a separate line in a receipt. Amount must be zero or more.
        /// </summary>
        public bool IsSurchargeFromPOS => false;

        /// <summary>
        /// Indicates if taxes are included in the amount provided. Must also return the tax amount in the response.
        /// </summary>
        public bool IsTaxFromPOS => false;

        /// <summary>
        /// Indicates that the terminal has the ability to perform key entry. Keyed entry should not be requested by MelveDex, but should be handled by the terminal.
        /// </summary>
        public bool IsManualEntryFromPOS => false;

        /// <summary>
        /// Indicates that the terminal has the ability to request / allow a Mail Order / Telephone Order. The terminal should note that this transaction is required.
        /// </summary>
        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// Indicates if a new token is hosted in the response for card-on-file transactions.
        /// </summary>
        public bool IsTokenInResponse => false;

        /// <summary>
        /// Indicates if a token is hosted instead of card PAN for original transaction referenced to transaction (used for request for refund, void, etc.)
        /// </summary>
        public bool IsTokenEFT => false;

        /// <summary>
        /// Indicates if refunds on a card can happen without actually dipping / tapping / swiping the card to refund. If this is false, the Refund Standalone setting would not be shown in MelveDex.
        /// </summary>
        public bool IsReferencedRefund => false;

        /// <summary>
        /// Indicates if the terminal uses a terminal reference ID (tr_id) instead of a Reference Number (RRN) for references to the original transactions (when using cancel and refund request)
        /// </summary>
        public bool IsStandaloneRefund => true;

        /// <summary>
        /// Indicates if the terminal can perform product level blocking
        /// </summary>
        public bool IsProductLevelBlocking => false;

        /// <summary>
        /// Indicates that MelveDex can send void requests for all types of transactions (Purchase, PreAuth, RequestCash, Refund)
        /// </summary>
        public bool IsVoidAny => true;

        /// <summary>
        /// Indicates if voucher / prepaid cards are supported.
        /// </summary>
        public bool IsVoucher => false;

        /// <summary>
        /// Indicates that the terminal returns a receipt to MelveDex
        /// </summary>
        public bool IsReceiptInResponse => true;

        /// <summary>
        /// Indicates that the terminal has handled the void request as a refund transaction
        /// </summary>
        public bool IsVoidHandledAsRefund => false;

        /// <summary>
        /// Indicates if a force flag can be set on a transaction
        /// </summary>
        public bool IsForceFlagPossible => false;

        /// <summary>
        /// Indicates if installments can be requested from the POS
        /// </summary>
        public bool IsInstallmentFromPOS => false;

        /// <summary>
        /// Indicates if installments can be requested on the terminal
        /// </summary>
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// An event that is fired periodically by an operation to indicate progress
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Instantiates a new instance of EFT
        /// </summary>
        public EFT(EAManagement eam)
        {
            this.eam = eam;
            // The logger is taken from the connection manager once here, so a logger set on the
            // manager later is not picked up by this instance.
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Base implementation of purchase within a EFT
        /// </summary>
        /// <param name="purchaseRequest">
        /// Purchase request data sent in by the POS
        /// </param>
        /// <returns>
        /// TransactionResponse containing the values
        /// indicating the success or failure of the transaction
        /// as well as any error messages.
        /// </returns>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseRequest: {purchaseRequest}");
                // The connection is opened inside the try block so that a failed connect still
                // reaches the finally block and CloseConnection runs.
                await eam.ConnectAsync();
                try
                {
                    // This flag is static on RequestHandler, so its value carries over between
                    // calls and instances until the next operation sets it again. If reading the
                    // setting fails, only a warning is logged and the previous value is kept.
                    RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                }
                catch (Exception fe)
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, $"Could not retrieve value for SettingType UseUniquePOSID: Message = {fe.Message}");
                }
                // The request is built only after the flag is set, so it uses this call's setting
                // value.
                var request = RequestHandler.CreateRequest(purchaseRequest, _pluginLogger);
                PublishProgressUpdate("Waiting for response");
                await eam.DAL.SendAsync(request);

                // Starting from an empty string makes the loop read at least once. Messages that
                // ResponseHandler rejects are dropped, and the loop has no count or time limit of
                // its own, so it relies on the receive call to throw or return.
                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    PublishProgressUpdate("Processing purchase request");
                    _pluginLogger.Log(LoggingLevel.DEBUG, "(Loop)Raw response: " + rawResponse.Replace("\0", ""));
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                PublishProgressUpdate("Processing purchase response");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                // The response is seeded from the request so that ResponseHandler fills in
                // terminal data on top of the request values.
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(purchaseRequest), _pluginLogger, eam.GetSettingsService());

                // Print confirmation is sent before validation, so the terminal is told to print
                // even if validation then rejects the response.
                await SendPrintConfirmationIfNeeded(response);
                DataValidation.ValidateReturnValues(response, purchaseRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in puchase: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Base implementation of refund within a EFT
        /// </summary>
        /// <param name="refundRequest">
        /// Refund request data sent in by the POS
        /// </param>
        /// <returns>
        /// TransactionResponse containing the values
        /// indicating the success or failure of the transaction
        /// as well as any error messages.
        /// </returns>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"RefundRequest: {refundRequest}");
                await eam.ConnectAsync();
                try
                {
                    // Same static flag as in PurchaseAsync; it is refreshed here so a refund does
                    // not reuse a stale value.
                    RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                }
                catch (Exception fe)
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, $"Could not retrieve value for SettingType UseUniquePOSID: Message = {fe.Message}");
                }
                var request = RequestHandler.CreateRequest(refundRequest, _pluginLogger);
                PublishProgressUpdate("Waiting for response");
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                // Unlike the purchase loop, this loop publishes no progress and logs nothing while
                // it waits.
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                PublishProgressUpdate("Processing refund response");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(refundRequest), _pluginLogger, eam.GetSettingsService());

                // Same order as the purchase: confirm receipt printing first, then validate.
                await SendPrintConfirmationIfNeeded(response);
                DataValidation.ValidateReturnValues(response, refundRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Base implementation of void within a EFT
        /// </summary>
        /// <param name="voidRequest">
        /// Void request data sent in by the POS
        /// </param>
        /// <returns>
        /// TransactionResponse containing the values
        /// indicating the success or failure of the transaction
        /// as well as any error messages.
        /// </returns>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidAsync: {voidRequest}");
                // Void never sets UseUniquePOSId, so the request is built with whatever value the
                // last operation left on RequestHandler.
                await eam.ConnectAsync();
                var request = RequestHandler.CreateRequest(voidRequest, _pluginLogger);
                PublishProgressUpdate("Waiting for response");
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                PublishProgressUpdate("Processing void response");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(voidRequest), _pluginLogger, eam.GetSettingsService());

                await SendPrintConfirmationIfNeeded(response);
                DataValidation.ValidateReturnValues(response, voidRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in coid: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Base implementation of pre-auth within a EFT
        /// </summary>
        /// <param name="purchaseRequest">
        /// Purchase request data sent in by the POS
        /// </param>
        /// <returns>
        /// TransactionResponse containing the values
        /// indicating the success or failure of the transaction
        /// as well as any error messages.
        /// </returns>
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PreAuth()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"PreAuthRequest: {purchaseRequest}");
                await eam.ConnectAsync();
                try
                {
                    RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                }
                catch (Exception fe)
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, $"Could not retrieve value for SettingType UseUniquePOSID: Message = {fe.Message}");
                }
                // A pre-auth takes a PurchaseRequest but is built by its own request method; the
                // response is still validated as PRE_AUTH.
                var request = RequestHandler.CreatePreAuthRequest(purchaseRequest, _pluginLogger);
                PublishProgressUpdate("Waiting for response");
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                PublishProgressUpdate("Processing pre-authorization response");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(purchaseRequest), _pluginLogger, eam.GetSettingsService());

                await SendPrintConfirmationIfNeeded(response);
                DataValidation.ValidateReturnValues(response, purchaseRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in PreAuth: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Operation call to finalize a pre-auth transaction
        /// </summary>
        /// <param name="finalizePreAuthRequest">
        /// Finalize pre-auth request data sent in by the POS
        /// </param>
        /// <returns>
        /// TransactionResponse containing the values
        /// indicating the success or failure of the transaction
        /// as well as any error messages.
        /// </returns>
        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreAuthAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"FinalizePreRequest: {finalizePreAuthRequest}");
                await eam.ConnectAsync();
                try
                {
                    RequestHandler.UseUniquePOSId = eam.GetSettingsService().GetValueBool(SettingType.UseUniquePOSID);
                }
                catch (Exception fe)
                {
                    _pluginLogger.Log(LoggingLevel.WARNING, $"Could not retrieve value for SettingType UseUniquePOSID: Message = {fe.Message}");
                }
                // The finalize request has its own builder and is validated as FINALIZE_PRE_AUTH.
                var request = RequestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest, _pluginLogger);
                PublishProgressUpdate("Waiting for response");
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                PublishProgressUpdate("Processing finalize pre-authorization response");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(finalizePreAuthRequest), _pluginLogger, eam.GetSettingsService());

                await SendPrintConfirmationIfNeeded(response);
                DataValidation.ValidateReturnValues(response, finalizePreAuthRequest);
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in FinalizePreAuth: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Not supported by Global Payments.
        /// </summary>
        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UpdatePreAuthAsync()");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Update pre-authorization is not supported by Global Payments");
        }

        /// <summary>
        /// Not supported by Global Payments.
        /// </summary>
        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelPreAuthAsync()");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Cancel pre-authorization is not supported by Global Payments");
        }

        /// <summary>
        /// Gets the last transaction on the terminal
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                await eam.ConnectAsync();
                // Reading the last transaction does not set UseUniquePOSId.
                var request = RequestHandler.CreateGetTransactionRequest(_pluginLogger);
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + rawResponse.Replace("\0", ""));
                // No request is available to seed the response, so an empty TransactionResponse is
                // used. No print confirmation is sent even if receipts are returned.
                var response = ResponseHandler.CreateResponse(rawResponse, new TransactionResponse(), _pluginLogger, eam.GetSettingsService());

                // The transaction type comes from the parsed response itself, because this call
                // could return any kind of transaction.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// Gets the last raw transaction on the terminal
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"Get last raw transaction exception: ");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                await eam.ConnectAsync();
                var request = RequestHandler.CreateGetTransactionRequest(_pluginLogger);
                await eam.DAL.SendAsync(request);
                var rawResponse = string.Empty;
                 
                // The raw string is returned exactly as received, with no null stripping and no
                // parsing.
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }

                return rawResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            // The message is always logged, even when nobody is subscribed to the event.
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Not supported by Global Payments.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetXReportAsync()");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "XReport method is not supported by Global Payments");
        }

        /// <summary>
        /// Clears the terminal and returns the data of the cleared transactions as part of the Z report
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetZReportAsync()");
            try
            {
                PublishProgressUpdate("Processing Z report");
                await eam.ConnectAsync();
                // The Z report uses the settlement request; there is no separate X report, so only
                // this settles the terminal.
                var request = RequestHandler.CreateSettlementRequest(_pluginLogger);
                await eam.DAL.SendAsync(request);

                var rawResponse = string.Empty;
                while (!ResponseHandler.IsValidResponse(rawResponse))
                {
                    rawResponse = await eam.DAL.ReceiveSingleMessageAsync();
                }
                // Nulls, carriage returns and line feeds are removed before parsing, which the
                // transaction responses do not do, so the report parser sees one continuous line.
                rawResponse = rawResponse.Replace("\0", "").Replace("\r", "").Replace("\n", "");
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Raw response: {rawResponse}");
                var response = ResponseHandler.CreateReportResponse(rawResponse, _pluginLogger, eam.GetSettingsService());
                _pluginLogger.Log(LoggingLevel.DEBUG, $"MelveDex response: {response}");

                // This assumes CreateReportResponse always sets Receipt; a null receipt would
                // throw here, and the exception would be wrapped below.
                _pluginLogger.Log(LoggingLevel.INFO, $"Z-Report:\n{response.Receipt.GetReceiptText()}");
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Z Report: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
            finally
            {
                await eam.CloseConnection();
            }
        }

        /// <summary>
        /// A print confirmation is sent only when at least one receipt has lines. A response with
        /// no receipt lines gets no confirmation.
        /// </summary>
        private async Task SendPrintConfirmationIfNeeded(TransactionResponse lsResponse)
        {
            if (lsResponse.CustomerReceipt.Lines.Count > 0 || lsResponse.MerchantReceipt.Lines.Count > 0)
            {
                await eam.DAL.SendAsync(RequestHandler.CreatePrintConfirmationRequest(_pluginLogger));
                // Exactly one message is read as the acknowledgement. It is logged but not checked
                // against IsValidResponse.
                var confirmPrintResponse = await eam.DAL.ReceiveSingleMessageAsync();
                _pluginLogger.Log(LoggingLevel.DEBUG, "Raw response: " + confirmPrintResponse.Replace("\0", ""));

                _pluginLogger.Log(LoggingLevel.INFO, "\n" + lsResponse.MerchantReceipt.GetReceiptText());
                _pluginLogger.Log(LoggingLevel.INFO, "\n" + lsResponse.CustomerReceipt.GetReceiptText());
            }
        }
    }
}
