/*
 * Runs payments on an EFTPosNZ terminal through the shared EAManagement connection (DAL), settings
 * and LocalStore. Purchase, refund and Z-report each connect, ping the terminal to make sure it is
 * free, send a request built by RequestHandler and turn the reply into a domain response through
 * ResponseHandler. Purchase and refund save the transaction id, type code and amount before
 * sending, and the recovery methods replay from that record. The verificationInProgress flag ties
 * a purchase or refund to a later VerifyAsync call, because it keeps the connection open for the
 * follow-up signature message. Voids go through the refund path.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataType = MelveDex.Domain.ExternalAccessoryManagement.DataType;

namespace MelveDex.Plugin.EFTPosNZ
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, ICancel, IGetTransaction, IVerification, ISignatureVerification
    {
        /// <summary>
        /// Shared plugin context that supplies the DAL connection, settings service, LocalStore and
        /// logger.
        /// </summary>
        private readonly EAManagement eam;
        /// <summary>
        /// Reset to false when a purchase, refund or verification starts. It is set true only when
        /// the terminal answers WaitingForInput, which stops the finally blocks from closing the
        /// connection so VerifyAsync can send on it.
        /// </summary>
        private bool verificationInProgress;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Fixed capability answers for the host. Cashback is allowed from the POS and the
        /// terminal, standalone refunds are allowed, and voids are handled as refunds; tips,
        /// tokens, MOTO and instalments are not offered.
        /// </summary>
        public bool IsCashbackFromPOS => true;
        public bool IsCashbackOnTerminal => true;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        /// <summary>
        /// Reads the PrinterOnTerminal setting on each access and negates it. With the registered
        /// default of true, receipts are not expected in the response.
        /// </summary>
        public bool IsReceiptInResponse => !eam.GetSettingsService().GetValueBool(SettingType.PrinterOnTerminal);
        public bool IsVoidHandledAsRefund => true;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Handed to ReceiveValidMessageAsync so updates from the terminal reach subscribers while
        /// a reply is awaited.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Steps run in this order: host validation, the plugin's own limits, connect, build, ping,
        /// save the last-transaction record, send, wait for a valid reply, then parse and validate
        /// the reply.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(PurchaseAsync) + "()");
            try
            {
                verificationInProgress = false;

                // Host-level checks run first, then ValidateRequest adds the terminal's amount and
                // id-length limits.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                ValidateRequest(purchaseRequest);

                // The connection must be open before PingAsync, because the ping travels over the
                // same DAL link.
                await eam.DAL.ConnectAsync();

                string request = RequestHandler.CreatePurchaseRequest(purchaseRequest,eam.GetSettingsService());

                // A busy terminal throws here, before SaveLastTransaction, so the stored record
                // still describes the previous transaction.
                await PingAsync();

                // The type code saved is the second comma-separated field of the built request.
                // GetTransactionAsync and GetLastTransactionAsync accept only the PUR, CSH or REF
                // codes when they replay this record.
                eam.LocalStore.SaveLastTransaction(purchaseRequest.TransactionId, request.Split(',')[1], purchaseRequest.AmountBreakdown.TotalAmount.ToString());
                // The record is saved before sending, so it is already in place if the send or the
                // wait for a reply fails.
                await eam.DAL.SendAsync(request);

                var responseMessage = await eam.DAL.ReceiveValidMessageAsync(ProgressUpdate);

                var purchaseTransactionResponse = ResponseHandler.ProcessPurchaseResponse(responseMessage, purchaseRequest, _pluginLogger);
                // The terminal wants a signature decision, so the connection stays open for
                // VerifyAsync or VerifySignatureAsync.
                if (purchaseTransactionResponse.AuthorizationStatus == AuthorizationStatus.WaitingForInput)
                {
                    verificationInProgress = true;
                }

                TransactionResponseValidationService.ValidateTransactionResponse(purchaseTransactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return purchaseTransactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
            finally
            {
                // The connection closes unless a verification is pending, in which case
                // VerifyAsync closes it later.
                if (!verificationInProgress)
                {
                    await eam.DAL.CloseAsync();
                }   
            }
        }

        /// <summary>
        /// Follows the same order as PurchaseAsync. The saved type is always the REFUND constant
        /// rather than a field taken from the built request.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(RefundAsync) + "()");

            try
            {
                verificationInProgress = false;

                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                ValidateRequest(refundRequest);

                await eam.DAL.ConnectAsync();

                string request = RequestHandler.CreateRefundRequest(refundRequest, eam.GetSettingsService());

                await PingAsync();

                eam.LocalStore.SaveLastTransaction(refundRequest.TransactionId, Constants.REFUND, refundRequest.AmountBreakdown.TotalAmount.ToString());
                await eam.DAL.SendAsync(request);
                TransactionResponse refundTransactionResponse = ResponseHandler.ProcessRefundResponse(await eam.DAL.ReceiveValidMessageAsync(ProgressUpdate), refundRequest, _pluginLogger);
                if (refundTransactionResponse.AuthorizationStatus == AuthorizationStatus.WaitingForInput)
                {
                    verificationInProgress = true;
                }

                TransactionResponseValidationService.ValidateTransactionResponse(refundTransactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return refundTransactionResponse;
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
                if (!verificationInProgress)
                {
                    await eam.DAL.CloseAsync();
                }  
            }
        }

        /// <summary>
        /// Copies the void's amount, manual-entry flag, original ids, tender type, token and
        /// transaction id into a RefundRequest and runs RefundAsync. A void is therefore saved and
        /// replayed with type REF.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(VoidAsync) + "()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest);
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "There is no void in EFTPOSNZ, calling refund...");
                RefundRequest refundRequest = new RefundRequest();
                refundRequest.AmountBreakdown = voidRequest.AmountBreakdown;
                refundRequest.ManualEntry = voidRequest.ManualEntry;
                refundRequest.OriginalIds = voidRequest.OriginalIds;
                refundRequest.TenderType = voidRequest.TenderType;
                refundRequest.Token = voidRequest.Token;
                refundRequest.TransactionId = voidRequest.TransactionId;
                return await this.RefundAsync(refundRequest);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// Reads the type code from originalIds.AdditionalId and replays a purchase or refund with
        /// only the transaction id filled in. Any other code, including null, throws
        /// TransactionNotFound.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetTransactionAsync) + "()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "OriginalIds: " + originalIds);

            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Sending the last transaction");

                string transType = originalIds.AdditionalId;

                switch (transType)
                {
                    case Constants.PURCHASE:
                    case Constants.CASH:
                        PurchaseRequest pr = new PurchaseRequest();
                        pr.TransactionId = originalIds.TransactionId;
                        return await PurchaseAsync(pr);
                    case Constants.REFUND:
                        RefundRequest rr = new RefundRequest();
                        rr.TransactionId = originalIds.TransactionId;
                        return await RefundAsync(rr);
                    default:
                        _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read last transaction type stored in AdditionalId: " + transType);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Unable to get last transaction type");
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransactionAsync: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }  
        }

        /// <summary>
        /// Returns the string form of the TransactionResponse from GetTransactionAsync.
        /// </summary>
        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            return (await GetTransactionAsync(originalIds)).ToString();
        }

        /// <summary>
        /// Replays the transaction recorded by LocalStore.SaveLastTransaction. PUR or CSH goes back
        /// through PurchaseAsync with the stored id and amount, and REF goes through RefundAsync
        /// with the id only.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetLastTransactionAsync) + "()");
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "Sending the last transaction");
                string id = eam.LocalStore.LastTransactionId;
                string type = eam.LocalStore.LastTransactionType;

                // The stored amount is the decimal.ToString() text written by PurchaseAsync or
                // RefundAsync and is parsed back here.
                decimal amount = Convert.ToDecimal(eam.LocalStore.LastTransactionAmount);

                if (string.IsNullOrEmpty(id))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Last transaction id is empty");
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Last transaction id is empty");
                }

                if (string.IsNullOrEmpty(type))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Last transaction type is empty");
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Last transaction type is empty");
                }

                switch (type)
                {
                    case Constants.PURCHASE:
                    case Constants.CASH:
                        PurchaseRequest pr = new PurchaseRequest();
                        pr.TransactionId = id;
                        pr.AmountBreakdown.TotalAmount = amount;
                        return await PurchaseAsync(pr);
                    case Constants.REFUND:
                        RefundRequest rr = new RefundRequest();
                        rr.TransactionId = id;
                        return await RefundAsync(rr);
                    default:
                        _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read last transaction type: " + type);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Unable to get last transaction type");
                }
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
        }

        /// <summary>
        /// Returns the string form of the response from GetLastTransactionAsync; failures are
        /// handled the same way as in the other methods.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(GetLastRawTransactionDataAsync) + "()");

            try
            {
                return (await GetLastTransactionAsync()).ToString();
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
        }

        /// <summary>
        /// Neither connects nor pings. It relies on the connection that a purchase or refund left
        /// open after a WaitingForInput reply, and its finally block always closes it.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(VerifyAsync) + "()");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "VerificationList: [" + string.Join(",", verifications) + "]");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"TransactionIdentification: {ids}");
            try
            {
                verificationInProgress = false;

                ValidateVerificationRequest(verifications);
                string verification = RequestHandler.CreateSignatureVerificationRequest(verifications, ids, eam.GetSettingsService());
                await eam.DAL.SendAsync(verification);
                TransactionResponse verificationResponse = ResponseHandler.ProcessVerifyResponse(await eam.DAL.ReceiveValidMessageAsync(ProgressUpdate), _pluginLogger);
                // The response is validated against the transaction type the terminal reports,
                // since this method does not know whether a purchase or a refund is being
                // verified.
                TransactionResponseValidationService.ValidateTransactionResponse(verificationResponse, verificationResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return verificationResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyAsync: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification", ex);
            }
            finally
            {
                await eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Wraps a single boolean Signature verification and targets the last stored transaction
        /// id. It must therefore follow the purchase or refund that asked for the signature.
        /// </summary>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            List<Verification> verifications = new List<Verification>
            {
                new Verification
                {
                    DataType = DataType.Bool,
                    Value = signatureConfirmation,
                    VerificationType = VerificationType.Signature
                }
            };

            TransactionIdentification identification = new TransactionIdentification
            {
                TransactionId = eam.LocalStore.LastTransactionId
            };

            return await VerifyAsync(verifications, identification);
        }

        /// <summary>
        /// Only the first list entry is checked. An empty list gives DataMissing, and a
        /// non-Signature type or non-Bool data type gives UnsupportedOperation.
        /// </summary>
        private void ValidateVerificationRequest(List<Verification> verifications)
        {
            if(verifications.Count == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "No verification sent in");
                throw new EFTException(EFTException.EFTErrorCode.DataMissing, "No verification sent in");
            }
            else if (verifications[0].VerificationType != VerificationType.Signature)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "EFTPosNZ only supports signature verification. " + verifications[0].VerificationType + " Recieved");
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "EFTPosNZ only supports signature verification.");
            }
            else if (verifications[0].DataType != DataType.Bool)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Signature only supports bool verification. " + verifications[0].DataType + " Recieved");
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "EFTPosNZ only supports bool verification.");
            }
        }

        /// <summary>
        /// Sends a cancel for the last stored transaction id over the current link without
        /// connecting, pinging or closing. It only has an effect while another operation's
        /// connection is open.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, nameof(CancelAsync) + "()");

            string request = RequestHandler.CreateCancelRequest(eam.GetSettingsService(), eam.LocalStore.LastTransactionId);

            await eam.DAL.SendAsync(request);
        }

        /// <summary>
        /// Always throws NotSupported from inside the try, so the return type is never satisfied.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "X-Report method is not supported by EFT Pos NZ");
                throw new EFTException(EFTException.EFTErrorCode.NotSupported, "X-Report method is not supported by EFT Pos NZ");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport" + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
        }

        /// <summary>
        /// Connects, pings, sends a settlement request and parses a ReportResponse, then closes the
        /// connection in every case. It leaves the last-transaction record untouched.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");
            try
            {
                await eam.DAL.ConnectAsync();

                // The Z-report gets its own id from Helpers.GetRandomDigits(9) because it has no
                // caller-supplied transaction id.
                string transactionId = Helpers.GetRandomDigits(9).ToString();
                string request = RequestHandler.CreateZReportRequest(transactionId, eam.GetSettingsService());

                await PingAsync();

                await eam.DAL.SendAsync(request);
                ReportResponse response = ResponseHandler.ProcessReportResponse(await eam.DAL.ReceiveValidMessageAsync(ProgressUpdate), _pluginLogger);

                _pluginLogger.Log(LoggingLevel.DEBUG, response.ToString());
                return response;

            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport" + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
            finally
            {
                await eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Terminal limits. A TotalAmount of 999999 passes and 1000000 is rejected; a 16-character
        /// TransactionId passes and 17 characters are rejected.
        /// </summary>
        private void ValidateRequest(BaseRequest request)
        {
            if(request.AmountBreakdown.TotalAmount > 999999)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TotalAmount exceeds 999999, TotalAmount: " + request.AmountBreakdown.TotalAmount.ToString());
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "TotalAmount exceed max value");
            }

            if(request.TransactionId.Length > 16)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId needs to be less then 17, TransactionId: " + request.TransactionId);
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "TransactionId length needs to be 16 or less");
            }
        }

        /// <summary>
        /// Sends the ping request built from settings and waits for the poll reply. A false result
        /// means the terminal is busy, and DeviceIsBusy is thrown before any transaction data is
        /// sent.
        /// </summary>
        private async Task PingAsync()
        {
            string request = RequestHandler.CreatePingRequest(eam.GetSettingsService());

            await eam.DAL.SendAsync(request);

            if (!await eam.DAL.ReceivePollAsync())
            {
                _pluginLogger.Log(LoggingLevel.WARNING, "Terminal is busy");
                throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy");
            }
        }

        /// <summary>
        /// Logs the message and raises ProgressUpdate only when there is a subscriber.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
