/*
 * Runs payment, refund, void, report, lookup, verification and cancel operations against a payment
 * terminal, over the connection and data link supplied by the injected EAManagement. Most
 * operations check the connection status, connect, send a request built by RequestHandler and
 * parse the reply with ResponseHandler. Purchase, refund and void instead hand the first reply to
 * PollPEDStatus. It keeps polling the terminal, answers its prompts through UpdateTransaction
 * (which polls again), and finally fetches the completed transaction by its source id. Shared
 * state ties the calls together: cancelRequest lets CancelAsync interrupt a running poll,
 * lastProgressUpdate suppresses repeated progress messages, and the local store keeps the id used
 * by the last-transaction lookups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.NetworkInternational.Communication.Model;
using static MelveDex.Domain.EFT.EFTException;

namespace MelveDex.Plugin.NetworkInternational
{
    /// <summary>
    /// Implements the plugin's EFT, report, verification, cancel, lookup and QR contracts for a
    /// single terminal; the boolean properties below are fixed answers about where amounts and
    /// features are entered.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, ISignatureVerification, IVerification, ICancel, ICardVerification, IGetTransaction, IQR
    {
        /// <summary>
        /// Source of the connection, the DAL link, the settings service, the local transaction
        /// store and the logger; every method goes through it.
        /// </summary>
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Cashback and tip are reported as entered on the terminal only, so the POS never supplies
        /// them in a request.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => true;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => true;
        /// <summary>
        /// Surcharge, tax, manual entry, MOTO, token, voucher and instalment features all report
        /// false here.
        /// </summary>
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;

        public bool IsManualEntryFromPOS => false;

        public bool IsMOTOFromPOS => false;

        public bool IsTokenInResponse => false;

        public bool IsTokenEFT => false;

        /// <summary>
        /// Refunds must reference an earlier transaction: PollPEDStatus answers the terminal's
        /// refund prompts with the original transaction id taken from the refund request.
        /// </summary>
        public bool IsReferencedRefund => true;

        public bool IsStandaloneRefund => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoidAny => true;

        public bool IsVoucher => false;

        /// <summary>
        /// Receipt text is expected in the terminal's transaction response, which ResponseHandler
        /// formats using ReceiptLineWidth.
        /// </summary>
        public bool IsReceiptInResponse => true;

        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Raised by PublishProgressUpdate with the terminal's display text while a transaction is
        /// being polled.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Set by CancelAsync when the link is open; the next loop pass in PollPEDStatus sends a
        /// cancel instead of a status request and clears it. Operations reset it at the start so a
        /// stale cancel is not applied to a new transaction.
        /// </summary>
        private bool cancelRequest;
        /// <summary>
        /// Read from settings on each access rather than cached, so a changed setting takes effect
        /// on the next response parsed.
        /// </summary>
        private int ReceiptLineWidth => eam.GetSettingsService().GetValueInt(ExternalAccessoryManagement.SettingType.ReceiptLineWidth);
        /// <summary>
        /// Last display text published; starts empty, so an empty first message is not published
        /// but any other first message is.
        /// </summary>
        private string lastProgressUpdate = string.Empty;

        /// <summary>
        /// Takes the logger from eam once; the other members read eam at call time.
        /// </summary>
        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
            cancelRequest = false;
        }

        /// <summary>
        /// Performs a purchase or a payment of a product.
        /// The POS is instructed to perform the transaction.
        /// </summary>
        /// <param name="purchaseRequest">The request with the needed information to do a purchase.</param>
        /// <returns>The transaction response.</returns>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // Flow: reset the cancel flag, connect, send the purchase request, poll the terminal
            // to completion, validate the result as a purchase and return it; the link is closed
            // in finally in every case.
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");

            await eam.GetConnectionStatusAsync();
            cancelRequest = false;
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest.ToString());

            try
            {
                await eam.ConnectAsync();

                // The scanPED value from eam is passed into the purchase request as well as the
                // request itself.
                var rawRequest = RequestHandler.CreatePurchaseRequest(purchaseRequest, eam.scanPED, _pluginLogger);
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);

                // For a QR tender with a scanned code, the polling below is skipped: the code is
                // pushed as the "alipaybarcode" update, and UpdateTransaction polls with no
                // request. That response is returned without the purchase validation step.
                if (purchaseRequest.TenderType == TenderType.QR && !string.IsNullOrEmpty(purchaseRequest.QRCode))
                {
                    return await UpdateTransaction("alipaybarcode", purchaseRequest.QRCode);
                }

                // Returns when the terminal reports its last message; prompts met along the way
                // are answered inside the poll.
                var purchaseResponse = await PollPEDStatus(rawResponse, purchaseRequest);

                // Checks the response against what this plugin declares in its capability flags,
                // as a purchase.
                TransactionResponseValidationService.ValidateTransactionResponse(purchaseResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return purchaseResponse;
            }
            catch (EngineException exception)
            {
                // On an engine error the link is closed first, so CancelAsync sees a closed link.
                // If DAL.Connected then reports false, it reconnects, asks for status and sends a
                // cancel only when the terminal reports a transaction still in progress.
                try
                {
                    await eam.DAL.CloseAsync();
                    await CancelAsync();
                }
                catch
                {
                    // If closing or cancelling fails, the original engine error is thrown instead
                    // of the cleanup error.
                    throw exception;
                }

                // After a successful cleanup the original engine exception propagates unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Any non-engine failure becomes an Unknown EFTException that keeps the original
                // as its inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
            finally
            {
                // Runs after the engine path has already closed once, so close can be called
                // twice; failures here are only logged so they cannot replace the returned
                // response or the thrown error.
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Performs a Refund. The user do not have
        /// to original card to do the refund.
        /// </summary>
        /// <param name="refundRequest">The request with the needed information to do a refund.</param>
        /// <returns>The transaction response.</returns>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest.ToString());
            cancelRequest = false;

            // A missing total amount is rejected before any connection is attempted.
            AmountService.ValidateIsMissing(ParamName.TotalAmount, refundRequest.AmountBreakdown.TotalAmount);

            await eam.GetConnectionStatusAsync();
            cancelRequest = false;

            try
            {
                await eam.ConnectAsync();

                // The refund request carries the original ids that PollPEDStatus later uses to
                // answer the terminal's refund prompts.
                var rawRequest = RequestHandler.CreateRefundRequest(refundRequest, _pluginLogger);
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);

                var refundResponse = await PollPEDStatus(rawResponse, refundRequest);

                // Validated as a refund against this plugin's capability flags.
                TransactionResponseValidationService.ValidateTransactionResponse(refundResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return refundResponse;
            }
            catch (EngineException exception)
            {
                // Same cleanup as purchase: close, then cancel any in-progress terminal
                // transaction, keeping the original engine error.
                try
                {
                    await eam.DAL.CloseAsync();
                    await CancelAsync();
                }
                catch
                {
                    throw exception;
                }

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Voids the specified transaction.
        /// </summary>
        /// <param name="voidRequest">The request with the needed information to do a void.</param>
        /// <returns>The transaction response.</returns>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");

            await eam.GetConnectionStatusAsync();

            cancelRequest = false;
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest.ToString());

            try
            {
                await eam.ConnectAsync();

                // The void request supplies OriginalIds.TransactionId, which the polling loop
                // sends when the terminal asks for the original transaction.
                var rawRequest = RequestHandler.CreateVoidRequest(voidRequest, _pluginLogger);
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);

                var voidResponse = await PollPEDStatus(rawResponse, voidRequest);

                TransactionResponseValidationService.ValidateTransactionResponse(voidResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return voidResponse;
            }
            catch (EngineException ee)
            {
                // Argument errors are rethrown before anything is closed or cancelled, because
                // they are raised by the void path itself rather than by a running terminal
                // transaction.
                if (ee is EFTArgumentException)
                    throw;

                try
                {
                    await eam.DAL.CloseAsync();
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Gets an X report. An X report is used when balancing
        /// a cash drawer. This can be done multiple times
        /// a day so that the shop can see how many transactions
        /// have been done.
        /// </summary>        
        /// <returns>The report response.</returns>
        public async Task<ReportResponse> XReportAsync()
        {
            // Reports do not poll: one request, one reply, parsed directly into a report using the
            // receipt line width.
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                cancelRequest = false;

                // The request is built before connecting, so a failure while building it happens
                // before any link is opened; the finally block still calls close.
                var rawRequest = RequestHandler.CreateXRequest();

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                // The raw report reply is logged at debug level before parsing.
                _pluginLogger.Log(LoggingLevel.DEBUG, rawResponse);

                // The report reply is not passed through transaction validation.
                return ResponseHandler.ProcessReportResponse(rawResponse, eam.GetSettingsService().GetValueInt(ExternalAccessoryManagement.SettingType.ReceiptLineWidth), _pluginLogger);
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not complete X-report", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Gets a Z report. This is normally used at the
        /// end of the day, when the shop is closed for
        /// the day.
        /// </summary>        
        /// <returns>The transaction response.</returns>
        public async Task<ReportResponse> ZReportAsync()
        {
            // Same single request-and-reply flow as the X report, with the Z request.
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                cancelRequest = false;

                var rawRequest = RequestHandler.CreateZRequest();

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                _pluginLogger.Log(LoggingLevel.DEBUG, rawResponse);

                return ResponseHandler.ProcessReportResponse(rawResponse, eam.GetSettingsService().GetValueInt(ExternalAccessoryManagement.SettingType.ReceiptLineWidth), _pluginLogger);
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Gets the last transaction.
        /// </summary>        
        /// <returns>The transaction response.</returns>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                cancelRequest = false;

                // The id comes from the local store, which PollPEDStatus updates with the
                // terminal's source id at the start and at completion of each polled transaction.
                var lastTransactionId = eam.LocalStore.LastTransactionId;

                var rawRequest = RequestHandler.CreateGetTransactionRequest(lastTransactionId);

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                // The reply is parsed as a full transaction response with the configured receipt
                // line width.
                var lastTransaction = ResponseHandler.ProcessTransactionResponse(rawResponse, eam.GetSettingsService().GetValueInt(ExternalAccessoryManagement.SettingType.ReceiptLineWidth), _pluginLogger);

                // The transaction type used for validation is taken from the response itself,
                // since the caller does not know what the last transaction was.
                TransactionResponseValidationService.ValidateTransactionResponse(lastTransaction, lastTransaction.TransactionType, this, _pluginLogger.GetLogHandle());
                return lastTransaction;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactionAsync: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactionAsync: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Gets the last transaction.
        /// </summary>        
        /// <returns>The transaction raw response.</returns>
        public async Task<String> GetLastRawTransactionDataAsync()
        {
            // Same lookup as GetLastTransactionAsync, but the terminal's reply is returned as an
            // unparsed string.
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                cancelRequest = false;

                var lastTransactionId = eam.LocalStore.LastTransactionId;

                var rawRequest = RequestHandler.CreateGetTransactionRequest(lastTransactionId);

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                // The raw reply is logged at info level and returned without parsing or
                // validation.
                _pluginLogger.Log(LoggingLevel.INFO, "Raw response: " + rawResponse);

                return rawResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionDataAsync: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionDataAsync: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Fetches one transaction by id and parses it without validation. PollPEDStatus also calls
        /// it once a transaction completes, so it connects and closes the link inside an operation
        /// that is still running. Its close is followed later by the caller's own close.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetTransactionAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                // Clearing the flag here also discards any cancel requested while the completed
                // transaction was being fetched.
                cancelRequest = false;

                var rawRequest = RequestHandler.CreateGetTransactionRequest(transactionIdentification.TransactionId);

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(rawResponse, ReceiptLineWidth, _pluginLogger);

                return transactionResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransactionAsync: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransactionAsync: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Same request as GetTransactionAsync, returning the unparsed reply string.
        /// </summary>
        public async Task<String> GetRawTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetRawTransactionAsync()");

            await eam.GetConnectionStatusAsync();

            try
            {
                cancelRequest = false;

                var rawRequest = RequestHandler.CreateGetTransactionRequest(transactionIdentification.TransactionId);

                await eam.ConnectAsync();
                var rawResponse = await eam.DAL.SendAndReceive(rawRequest);
                _pluginLogger.Log(LoggingLevel.INFO, "Raw response: " + rawResponse);

                return rawResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransactionAsync: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransactionAsync: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Publishes the progress update.
        /// </summary>
        /// <param name="message">Information to publish.</param>
        private void PublishProgressUpdate(string message)
        {
            // Publishes only when the text differs from the previous one. For example, "Insert
            // card", "Insert card", "Enter PIN" raises two events. The message must be non-null
            // because Equals is called on it.
            if (!message.Equals(lastProgressUpdate))
            {
                _pluginLogger.Log(LoggingLevel.INFO, string.Format("{0}: Message={1}", "PublishProgressUpdate()", message));
                ProgressUpdate?.Invoke(message);
            }

            // Stored even when unchanged, so the comparison is always against the most recent
            // display text.
            lastProgressUpdate = message;
        }

        /// <summary>
        /// Answers a terminal prompt by sending the parameter name with its value, then resumes
        /// polling from the reply. It and PollPEDStatus call each other, so each answered prompt
        /// adds one nested poll.
        /// </summary>
        private async Task<TransactionResponse> UpdateTransaction(string parameter, string parameterValue, BaseRequest baseRequest = null)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Updating transaction with parameter: " + parameter + " and with the value: " + parameterValue);

            var updateTransactionResponse = await eam.DAL.SendAndReceive(RequestHandler.CreateUpdateTransactionRequest(parameter, parameterValue));
            // The reply to the update is parsed as a status to see what the terminal wants next.
            var updateTransactionStatus = ResponseHandler.ProcessStatusResponse(updateTransactionResponse, _pluginLogger);

            // If the terminal now asks for transaction confirmation, a fresh status reply is
            // fetched and polling starts from that reply instead. PollPEDStatus then answers the
            // confirmation prompt on its own.
            if (updateTransactionStatus.Parameter == "confirmtxn")
            {
                updateTransactionResponse = await eam.DAL.SendAndReceive(RequestHandler.CreateGetStatusRequest());
            }

            // baseRequest is null for the scanned code, signature and card data updates. In that
            // case the loop's refund and void prompts are answered with an empty string.
            return await PollPEDStatus(updateTransactionResponse, baseRequest);
        }

        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="signatureConfirmation">if set to <c>true</c> signature is correct, else incorrect.</param>
        /// <returns>The updated transaction response.</returns>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            // Sends the operator's signature decision to the ongoing transaction as "true" or
            // "false" and continues polling to the final response.
            _pluginLogger.Log(LoggingLevel.INFO, "VerifySignatureAsync() confirm: " + signatureConfirmation);

            await eam.GetConnectionStatusAsync();

            try
            {
                await eam.ConnectAsync();
                // Connecting first is needed because UpdateTransaction sends on the link without
                // connecting itself.
                var verifyResponse = await UpdateTransaction("signature", signatureConfirmation ? "true" : "false");

                // Validated against the transaction type the terminal reports, since the original
                // operation type is not known here.
                TransactionResponseValidationService.ValidateTransactionResponse(verifyResponse, verifyResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return verifyResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifySignatureAsync: " + exception.Message);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifySignatureAsync: " + ex.Message);

                throw new EFTException(EFTErrorCode.Unknown, "Could not verify the signature", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Verifies the card data.
        /// </summary>
        /// <param name="cardData">The card data.</param>
        /// <returns>The updated transaction response.</returns>
        public async Task<TransactionResponse> VerifyCardDataAsync(string cardData)
        {
            // Unlike the other operations, it does not check the connection status before
            // connecting.
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyCardDataAsync() with parameter: " + cardData);

            try
            {
                await eam.ConnectAsync();
                // The card data is sent as the "magstripeconfirm" update, and polling continues
                // until the transaction ends.
                var verifyResponse = await UpdateTransaction("magstripeconfirm", cardData);

                TransactionResponseValidationService.ValidateTransactionResponse(verifyResponse, verifyResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return verifyResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyCardDataAsync: " + exception.Message);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyCardDataAsync: " + ex.Message);
                throw new EFTException(EFTErrorCode.Unknown, "Could not verify the card data", ex);
            }
            finally
            {
                try { await eam.DAL.CloseAsync(); }
                catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
            }
        }

        /// <summary>
        /// Verifies the specified verifications for cancelation in case the PED is requesting 
        /// while avoiding to present the status to the operator as the POS is the one requesting the cancelling.
        /// </summary>
        /// <param name="verifications">List of verifications that PED requests.</param>
        /// <param name="ids">Identifications for the transaction.</param>
        /// <returns>The transaction response.</returns>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            // Confirms that the terminal has a transaction in progress, then applies each
            // verification in list order. Each verification opens and closes its own connection
            // through the verify methods.
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAsync()");

            await eam.ConnectAsync();

            var rawResponse = await eam.DAL.SendAndReceive(RequestHandler.CreateGetStatusRequest());
            NIBaseResponse status = ResponseHandler.ProcessStatusResponse(rawResponse, _pluginLogger);

            // The status-check link is closed before the verifications, because each verify method
            // connects and closes on its own.
            await eam.DAL.CloseAsync();

            // Thrown outside the try block, so TransactionNotFound reaches the caller unchanged
            // rather than being wrapped.
            if (!status.InProgress)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "No ongoing transaction");
                throw new EFTException(EFTErrorCode.TransactionNotFound, "Transaction not found");
            }

            // Stays null and is returned as null when the verification list is empty.
            TransactionResponse transactionResponse = null;

            try
            {
                // Only the response from the last verification is returned. Any type other than
                // signature or card data stops the loop with NotSupported, after earlier entries
                // have already been sent.
                foreach (var verification in verifications)
                {
                    if (verification.VerificationType == VerificationType.Signature)
                    {
                        transactionResponse = await VerifySignatureAsync(VerificationService.ParseBoolean(verification.Value));
                    }
                    else if (verification.VerificationType == VerificationType.CardData)
                    {
                        transactionResponse = await VerifyCardDataAsync(verification.Value.ToString());
                    }
                    else
                    {
                        throw new EFTException(EFTErrorCode.NotSupported, $"VerificationType: {verification.VerificationType} is not supported by Network International");
                    }
                }

                return transactionResponse;
            }
            catch (EngineException exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + exception.Message);

                // An invalid verification value does not throw; it becomes an error response built
                // from the caller's transaction ids and the exception message.
                if (exception is EFTArgumentException argException && argException.ParamName == ParamName.VerificationValue)
                {
                    return ResponseHandler.CreateErrorResponse(ids, argException.Message);
                }

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + ex.Message);

                // Other failures become Unknown without the original exception attached.
                throw new EFTException(EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }

        /// <summary>
        /// Works in two modes. With no open link, it opens its own session, cancels only if the
        /// terminal reports a transaction in progress, and closes. With an open link, it only
        /// raises cancelRequest, and the running PollPEDStatus loop sends the cancel on its next
        /// pass.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");

            if (!eam.DAL.Connected)
            {
                await eam.GetConnectionStatusAsync();

                try
                {
                    await eam.ConnectAsync();
                    var rawResponse = await eam.DAL.SendAndReceive(RequestHandler.CreateGetStatusRequest());
                    NIBaseResponse status = ResponseHandler.ProcessStatusResponse(rawResponse, _pluginLogger);

                    if (status.InProgress)
                    {
                        await eam.DAL.SendAndReceive(RequestHandler.CreateCancelRequest());
                    }
                }
                catch (EngineException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Error in CancelAsync: " + ex.Message);

                    // Non-engine failures while cancelling are reported as Unknown without the
                    // inner exception.
                    throw new EFTException(EFTErrorCode.Unknown, "Could not cancel the transaction");
                }
                finally
                {
                    try { await eam.DAL.CloseAsync(); }
                    catch { _pluginLogger.Log(LoggingLevel.ERROR, "Unable to close the connection, ignoring error so we dont return wrong exception"); }
                }
            }
            else
            {
                // Re-reads Connected when setting the flag, so the flag stays false if the link
                // has closed since the check above.
                await Task.Run(() =>
                {
                    cancelRequest = eam.DAL.Connected;
                });
            }
        }

        /// <summary>
        /// Polls the terminal until ResponseHandler reports the last message, answering prompts and
        /// honouring cancel requests. It then returns either the completed transaction fetched by
        /// source id, the parsed cancel reply, or the last reply parsed with the request for
        /// context. The request may be null when called from UpdateTransaction.
        /// </summary>
        private async Task<TransactionResponse> PollPEDStatus(string response, BaseRequest request = null)
        {
            NIBaseResponse rawResponse = ResponseHandler.ProcessStatusResponse(response, _pluginLogger);
            string cancelResponse = string.Empty;

            // Saving the source id right away lets the last-transaction lookups find this
            // transaction even if polling is interrupted later.
            eam.LocalStore.SaveLastTransaction(rawResponse?.SourceId);

            bool isLastMessage;
            // Each pass sends exactly one request, either a cancel or a status request, and
            // handles its reply.
            while (!ResponseHandler.IsLastMessage(rawResponse, out isLastMessage))
            {
                // Reset each pass; these stay empty and Credit unless the request is a refund or
                // void.
                string refundTransactionID = string.Empty;
                TenderType refundTenderType = TenderType.Credit;

                // A pending cancel replaces this pass's status request. Its reply is kept only if
                // ResponseHandler reports the cancel as successful, and the flag is cleared so the
                // cancel is sent once.
                if (cancelRequest)
                {
                    response = await eam.DAL.SendAndReceive(RequestHandler.CreateCancelRequest());
                    cancelResponse = ResponseHandler.IsCancelSuccessful(response) ? response : "";
                    cancelRequest = false;
                }
                else
                {
                    response = await eam.DAL.SendAndReceive(RequestHandler.CreateGetStatusRequest());
                }

                rawResponse = ResponseHandler.ProcessStatusResponse(response, _pluginLogger);
                // Progress is published from the reply of every pass, including the reply to a
                // cancel.
                PublishProgressUpdate(rawResponse.DisplayText);

                // Refunds answer with OriginalIds.EFTTransactionId and keep their tender type;
                // voids answer with OriginalIds.TransactionId instead.
                if (request is RefundRequest refundRequest)
                {
                    refundTransactionID = refundRequest?.OriginalIds?.EFTTransactionId;
                    refundTenderType = refundRequest.TenderType;
                }
                else if(request is VoidRequest voidRequest)
                {
                    refundTransactionID = voidRequest?.OriginalIds?.TransactionId;
                }

                // Each recognised prompt is answered once and ends this loop. UpdateTransaction
                // then polls again from the terminal's reply, so the final response comes from
                // that nested poll.
                if (rawResponse.Parameter == "refundapprovalcode")
                {
                    // With no request, for example after a scanned code or signature update, the
                    // prompt is answered with an empty string.
                    return await UpdateTransaction("refundapprovalcode", request == null ? "" : refundTransactionID, request);
                }
                else if (rawResponse.Parameter == "originalsourceid")
                {
                    return await UpdateTransaction("originalsourceid", request == null ? "" : refundTransactionID, request);
                }
                else if (rawResponse.Parameter == "confirmtxn")
                {
                    // Confirmation prompts are always answered positively: "true" for confirmtxn
                    // and "ok" for confirm.
                    return await UpdateTransaction("confirmtxn", "true", request);
                }
                else if (rawResponse.Parameter == "confirm")
                {
                    return await UpdateTransaction("confirm", "ok", request);
                }
                else if (rawResponse.Parameter == "alipayid")
                {
                    // Only refund requests provide the additional id; for any other request the
                    // value sent is null.
                    var alipayAdditionalId = (request as RefundRequest)?.OriginalIds?.AdditionalId;
                    return await UpdateTransaction("alipayid", alipayAdditionalId, request);
                }
                else if (rawResponse.Parameter == "amount" && refundTenderType == TenderType.QR)
                {
                    return await UpdateTransaction("amount", request?.AmountBreakdown?.TotalAmount.ToString(), request);
                }
            }

            // A completed transaction is stored again and then fetched in full by source id, which
            // opens and closes its own connection.
            if (rawResponse.Complete)
            {
                eam.LocalStore.SaveLastTransaction(rawResponse?.SourceId);

                return await GetTransactionAsync(new TransactionIdentification { TransactionId = rawResponse?.SourceId });
            }
            else if (!string.IsNullOrEmpty(cancelResponse))
            {
                return ResponseHandler.ProcessCancelResponse(cancelResponse, ReceiptLineWidth, _pluginLogger);
            }
            else
            {
                // Otherwise the last reply is parsed directly, with the request passed along for
                // context.
                TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(response, ReceiptLineWidth, _pluginLogger, request);
                return transactionResponse;
            }
        }
    }
}
