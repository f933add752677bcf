/*
 * Exposes payment operations on the terminal, such as purchase, refund, void, verification,
 * cancel, reports and card data, by passing validated requests to the DAL of the EAManagement it
 * was built from. The fixed flags tell the host which amounts and features the POS must supply and
 * which are not available. Most operations follow the same pattern: log the request, check it,
 * call the DAL and log the response. An EngineException is passed on unchanged, and any other
 * exception is turned into an EFTException. Text events from the DAL's ComBridgeEvent are
 * forwarded to ProgressUpdate listeners.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.Standard
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IOfflineEFT, ICardData, IVoiceAuthentication, IVerification, ISignatureVerification, ICancel
    {
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// These constant flags describe what this integration supports. Cashback, tip, surcharge
        /// and tax amounts come from the POS and are not entered on the terminal, and manual entry,
        /// MOTO, tokens, referenced refunds, vouchers and instalments are reported as unavailable.
        /// </summary>
        public bool IsCashbackFromPOS { get { return true; } }
        public bool IsCashbackOnTerminal { get { return false; } }

        public bool IsTipFromPOS { get { return true; } }
        public bool IsTipOnTerminal { get { return false; } }

        public bool IsSurchargeFromPOS { get { return true; } }

        public bool IsTaxFromPOS { get { return true; } }

        public bool IsManualEntryFromPOS { get { return false; } }

        public bool IsMOTOFromPOS { get { return false; } }

        public bool IsTokenInResponse { get { return false; } }

        public bool IsTokenEFT { get { return false; } }

        public bool IsReferencedRefund { get { return false; } }

        /// <summary>
        /// Refunds are standalone and do not point back to an earlier transaction, which matches
        /// RefundAsync sending only the request.
        /// </summary>
        public bool IsStandaloneRefund { get { return true; } }

        public bool IsProductLevelBlocking { get { return false; } }

        public bool IsVoidAny { get { return false; } }

        public bool IsVoucher { get { return false; } }

        /// <summary>
        /// Receipts come back inside the TransactionResponse. PurchaseAsync fills in a missing
        /// receipt from the other one.
        /// </summary>
        public bool IsReceiptInResponse { get { return true; } }

        public bool IsVoidHandledAsRefund { get { return false; } }

        public bool IsForceFlagPossible { get { return false; } }

        public bool IsInstallmentFromPOS { get { return false; } }

        public bool IsInstallmentFromPED { get { return false; } }

        /// <summary>
        /// Raised for local progress messages from CancelAsync and for every message the DAL sends
        /// through ComBridgeEvent.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Gives access to the shared DAL and logger. Every operation reads dal from it at call
        /// time, so a DAL created later by InitAsync is used, although that DAL's events are not
        /// subscribed.
        /// </summary>
        private EAManagement EaManagement { get; set; }

        public EFT(IEAManagement eaManagement)
        {
            // Only the concrete EAManagement is accepted, because the DAL and logger are reached
            // through its members. Any other IEAManagement throws UnknownEAManagementType.
            if (eaManagement is EAManagement)
            {
                EaManagement = eaManagement as EAManagement;
            }
            else
            {
                _pluginLogger?.Log(LoggingLevel.ERROR, "Unknown EA management");
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA management");
            }

            _pluginLogger = EaManagement.PluginLogger;
            if (EaManagement.dal != null)
            {
                // Each EFT adds its own handler, and GetEFT creates a new EFT on every call, so
                // several live instances each receive the same terminal events.
                EaManagement.dal.ComBridgeEvent += OnComBridgeEventActivated;
            }
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(PurchaseAsync)}()");

            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, purchaseRequest.ToString());
                ValidateRequestData(purchaseRequest);

                // The only difference from PurchaseOfflineAsync is the second argument, which is
                // false there.
                TransactionResponse r = await EaManagement.dal.PurchaseAsync(purchaseRequest, true, true);

                // Makes both receipt fields usable. A missing merchant receipt, or one with at
                // most one line, is replaced by the customer receipt. For example, a 1-line
                // merchant receipt and a 20-line customer receipt end up as the same 20-line
                // object in both fields. Otherwise a missing customer receipt gets the merchant
                // receipt.
                if (r.MerchantReceipt == null || r.MerchantReceipt.Lines.Count <= 1)
                {
                    r.MerchantReceipt = r.CustomerReceipt;
                }
                else if (r.CustomerReceipt == null)
                {
                    r.CustomerReceipt = r.MerchantReceipt;
                }

                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());

                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in Purchase. Message={e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown exception in Purchase. Message=" + e.Message, e);
            }
        }

        public async Task<TransactionResponse> PurchaseOfflineAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(PurchaseOfflineAsync)}()");

            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, purchaseRequest.ToString());
                ValidateRequestData(purchaseRequest);

                // Unlike PurchaseAsync, the receipts are returned exactly as the DAL supplies
                // them.
                TransactionResponse r = await EaManagement.dal.PurchaseAsync(purchaseRequest, false, true);

                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());

                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in Purchase. Message={e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown exception in Purchase. Message=" + e.Message, e);
            }
        }


        public async Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(string authorisationNumber)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(ConfirmVoiceAuthenticationAsync)}()");

            try
            {
                // Null and "" are both rejected with DataMissing before any length check.
                if (string.IsNullOrEmpty(authorisationNumber))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Authorisation number is missing");
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Authorisation number is missing");
                }

                // Only length is checked, not the characters. For example, "123456" is sent and
                // "1234567" is rejected.
                if (authorisationNumber.Length > 6)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Authorization number cannot be longer than 6 digits");
                    throw new EFTException(
                        EFTException.EFTErrorCode.RequestArgumentError,
                        "Authorization number cannot be longer than 6 digits");
                }

                TransactionResponse r = await EaManagement.dal.SendVoiceAuthenticationNumberAsync(authorisationNumber);

                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ConfirmVoiceAuthentication error: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not complete voice authentication");
            }
        }

        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {

            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(VerifySignatureAsync)}()");

            try
            {
                // The flag is sent as is: true accepts the signature and false rejects it.
                TransactionResponse r = await EaManagement.dal.VerifySignatureAsync(signatureConfirmation);

                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    "Exception when trying to finish voice authentication e="
                    + e);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                    "Exception when trying to finish voice authentication e=" + e.Message);
            }
        }

        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(VerifyAsync)}()");

            try
            {

                // Only the first entry is ever handled. Each branch either returns or throws, so
                // any later verifications in the list are ignored.
                foreach (var verification in verifications)
                {
                    if (verification.VerificationType.Equals(VerificationType.Signature))
                    {
                        // Value must be a boxed bool. Any other type throws an invalid cast, which
                        // the general catch reports as UnableToProcessRequest.
                        return await VerifySignatureAsync((bool)verification.Value);
                    }
                    else if (verification.VerificationType.Equals(VerificationType.VoiceAuthentication))
                    {
                        // Value is turned into text, so the voice-authentication length and empty
                        // checks apply to its ToString result.
                        return await ConfirmVoiceAuthenticationAsync(verification.Value.ToString());
                    }
                    else
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"VerificationType: {verification.VerificationType} is not supported by Nets");
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"VerificationType: {verification.VerificationType} is not supported by Nets");
                    }
                }
                // Reached only when the list is empty.
                _pluginLogger.Log(LoggingLevel.ERROR, "No verification type received");
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "No verification type received");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification error: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not complete the verification");
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(RefundAsync)}()");

            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, refundRequest.ToString());
                ValidateRequestData(refundRequest);
                // The second argument is always true here.
                TransactionResponse r = await EaManagement.dal.RefundAsync(refundRequest, true);
                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in Purchase. Message={e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown exception in Refund. Message=" + e.Message, e);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(VoidAsync)}()");

            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, voidRequest.ToString());
                ValidateRequestData(voidRequest);

                // A void is allowed only against the terminal's last transaction, so that
                // transaction is fetched before anything is sent.
                TransactionResponse lastTransaction = await EaManagement.dal.GetLastTransactionAsync();
                if (lastTransaction == null || lastTransaction.AmountBreakdown == null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Cannot void, no transaction available on PED");
                    throw new EFTException(
                       EFTException.EFTErrorCode.InvalidOperation,
                       "Cannot void, no transaction available on PED");
                }

                // The void must match the last transaction's total, and that transaction must
                // carry a card number. For example, a last sale of 1500 with a card number allows
                // a void of 1500, while a void of 1400 or a sale with no card number is rejected
                // with InvalidOperation.
                if (!lastTransaction.AmountBreakdown.TotalAmount.Equals(voidRequest.AmountBreakdown.TotalAmount) ||
                    string.IsNullOrEmpty(lastTransaction.CardDetails?.CardNumber))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Only possible to void last transaction");
                    throw new EFTException(
                        EFTException.EFTErrorCode.InvalidOperation,
                        "Only possible to void last transaction");
                }

                // The original voidRequest is sent. The fetched transaction is used only for the
                // checks above.
                TransactionResponse r = await EaManagement.dal.VoidAsync(voidRequest);

                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in Void. Message={e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown exception in Void. Message=" + e.Message, e);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Get last transaction exception: ");

            try
            {
                TransactionResponse r = await EaManagement.dal.GetLastTransactionAsync();
                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unknown error when calling GetLastTransaction");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unknown error when calling GetLastTransaction", e);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetLastRawTransactionDataAsync)}()");

            try
            {
                // Logging calls ToString on the string, so a null result from the DAL ends in the
                // Unknown EFTException below.
                string r = await EaManagement.dal.GetLastRawTransactionAsync();
                _pluginLogger.Log(LoggingLevel.DEBUG, r.ToString());
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unknown error when calling GetLastRawTransaction");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown error when calling GetLastRawTransaction", e);
            }
        }

        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(CancelAsync)}()");

            // The first progress message is raised before the DAL is asked to cancel.
            OnProgressUpdate("Cancelling transaction");

            // A true result from the DAL means the terminal took the cancel; a false result is
            // reported as a failure.
            if (await EaManagement.dal.CancelTransactionAsync())
            {
                OnProgressUpdate("Cancel sent, process continues");
                return;
            }

            _pluginLogger.Log(LoggingLevel.ERROR, "Unable to cancel process");
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to cancel process");
        }

        /// <summary>
        /// Subscribed in the constructor. Each terminal message is logged at DEBUG and passed on
        /// unchanged as a progress update.
        /// </summary>
        public void OnComBridgeEventActivated(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Event from ComBridge detected: " + message);
            OnProgressUpdate(message);
        }

        public void OnProgressUpdate(string message)
        {
            // With no subscribers, the message is dropped.
            ProgressUpdate?.Invoke(message);
        }

        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetXReportAsync()");

            _pluginLogger.Log(LoggingLevel.ERROR, "XReport is not supported by Nets");

            // Always throws NotSupported, so the host needs another path for interim reports.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "XReport is not supported by Nets");
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(ZReportAsync)}()");

            try
            {
                // The Z report is carried out as a terminal flush. The response holds only an
                // empty receipt of type ZReport, with no lines from the terminal.
                await EaManagement.dal.FlushTerminalAsync();

                return new ReportResponse
                {
                    Receipt = new Receipt(ReceiptType.ZReport)
                };

            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Here the whole exception text, including its stack trace, goes into both the log
                // and the EFTException message, and no inner exception is attached.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception when trying to send Z Report: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Exception when trying to send Z Report: {e}");
            }
        }

        /// <summary>
        /// Shared precondition check for purchase, offline purchase, refund and void. The first
        /// rule that fails throws an EFTArgumentException that names the offending parameter.
        /// </summary>
        private void ValidateRequestData(BaseRequest request)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(ValidateRequestData)}()");

            var amountBreakDown = request.AmountBreakdown;

            // A missing breakdown and a negative total give the same error. A total of 0 passes.
            if (amountBreakDown == null || amountBreakDown.TotalAmount < 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount is missing or is negative");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.TotalAmount, "Amount is missing or is negative");
            }

            try
            {
                // The upper bound is strict. A total of 21474835 passes, and 21474836 or more is
                // rejected.
                if (request.AmountBreakdown.TotalAmount >= 21474836)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Amount exceeds int value");
                    throw new EFTArgumentException(
                        EFTException.EFTErrorCode.RequestArgumentError,
                        ParamName.TotalAmount, "Amount exceeds int value");
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception when checking total amount value: Message={e.Message}");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.TotalAmount, "Amount exceeds int value");
            }

            // Voids skip the currency check, since VoidAsync checks them against the last
            // transaction's total instead.
            if (!(request is VoidRequest))
            {
                // currency code check
                CurrencyCode currencyCode = CurrencyCodeService.Instance.GetCurrencyCode(amountBreakDown.CurrencyCode.ToString());
                if (currencyCode.Equals(CurrencyCode.Unknown))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Currency code is missing");
                    throw new EFTArgumentException(
                        EFTException.EFTErrorCode.RequestArgumentError,
                        ParamName.CurrencyCode, "Currency code is missing");
                }
            }

            // transactionID check
            if (request.TransactionId.Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unique transaction ID is missing");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.TransactionId, "Unique transaction ID is missing");
            }
        }

        public async Task<Dictionary<string, string>> GetCardData()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetCardData)}()");

            try
            {
                // Returns the DAL's key/value card fields unchanged.
                Dictionary<string, string> r = await EaManagement.dal.GetCardDataAsync();

                // Logging the dictionary prints only its type name, not the card fields.
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Card data={r}");
                return r;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in GetCardData. Message={e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Unknown exception in GetCardData. Message=" + e.Message, e);
            }
        }

        public async Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetCardDetails)}()");
            _pluginLogger.Log(LoggingLevel.INFO, $"Notification: {notification}");

            // The notification is only logged and has no effect on the read. DAL errors come back
            // already wrapped by GetCardData.
            Dictionary<string, string> details = await GetCardData();

            return new CardReadDetails
            {
                KeyValuePairs = details
            };
        }
    }

}
