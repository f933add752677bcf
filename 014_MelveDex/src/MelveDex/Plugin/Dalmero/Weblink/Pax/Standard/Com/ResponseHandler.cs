/*
 * Turns the terminal web service's HTTP replies into results for the till. ProcessStatusCode
 * returns true for 200 and 201 and false for 206, publishing any new status descriptions as
 * progress messages; every other status throws. The body parsers read the pairing token, the
 * transaction's uti, the final transaction result or a report, and turn parse failures into an
 * EFTException. The progress callback and the list of already published statuses are static, so
 * all instances share them, and the list persists between calls until a 201 or an error status
 * clears it.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveDex.Core;
using RestSharp;
using RestSharp.Serialization.Json;
using Dalmero.Weblink.PAX.Standard.Com.Model;
using Dalmero.Weblink.PAX.Standard.Com.Objects;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard.Com
{
    internal class ResponseHandler
    {
        /// <summary>
        /// Holds one callback at a time, because SetProgressUpdateEvent assigns rather than adds; a
        /// null callback turns publishing into a no-op.
        /// </summary>
        public static event EFTProgressUpdate ProgressUpdateEvent;

        /// <summary>
        /// Holds the status descriptions already published for the current transaction. It is used
        /// to skip repeats and, through its Count, to skip replies with no new statuses.
        /// </summary>
        public static List<string> statusList = new List<string>();

        private readonly PluginLogger _pluginLogger;

        public ResponseHandler(EAManagement eam)
        {
            _pluginLogger = eam.PluginLogger;
        }

        public static void SetProgressUpdateEvent(EFTProgressUpdate ProgressUpdate)
        {
            ProgressUpdateEvent = ProgressUpdate;
            ProgressUpdate += PublishProgressUpdate;
        }

        public static void PublishProgressUpdate(string message)
        {
            ProgressUpdateEvent?.Invoke(message);
        }

        /// <summary>
        /// Sets the progress callback first, so statuses published while handling a 206 reach this
        /// call's callback. Unlike 201 and the error statuses, 200 leaves the status list as it is.
        /// </summary>
        public bool ProcessStatusCode(IRestResponse response, EFTProgressUpdate progressUpdate)
        {
            SetProgressUpdateEvent(progressUpdate);

            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    return true;
                // Clearing on 201 means all of the next transaction's statuses count as new and
                // are published again.
                case HttpStatusCode.Created:
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    statusList.Clear();
                    return true;
                // The list is not cleared here, so across repeated 206 replies only descriptions
                // not yet seen are published.
                case HttpStatusCode.PartialContent:
                    DisplayStatusMessage(response);
                    return false;

                case HttpStatusCode.BadRequest:
                    statusList.Clear();
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    throw new EAException(EAException.EAErrorCode.CouldNotParseData, "Could not parse the request");

                case HttpStatusCode.PaymentRequired:
                    statusList.Clear();
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Terminal pairing is required");

                // 402 and 403 both map to DevicePairingNeeded with the same message, so the caller
                // cannot tell them apart.
                case HttpStatusCode.Forbidden:
                    statusList.Clear();
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Terminal pairing is required");

                case HttpStatusCode.RequestTimeout:
                    statusList.Clear();
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                default:
                    statusList.Clear();
                    _pluginLogger.Log(LoggingLevel.TRACE, response.Content);
                    throw new EAException(EAException.EAErrorCode.Unknown, response.ErrorMessage);
            }
        }

        /// <summary>
        /// Parses a single status object from a string with Newtonsoft.Json, in the form
        /// DisplayStatusMessage cuts out of the Statuses field. A parse error is logged and
        /// rethrown as an EFTException.
        /// </summary>
        public DalmeroStatusResponse ProcessStatusResponse(string response)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeroStatusResponse>(response);
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        public string ProcessPairResponse(IRestResponse response)
        {
            try
            {
                var deserializer = new JsonDeserializer();

                var pairResponse = deserializer.Deserialize<DalmeroPairResponse>(response);

                return pairResponse.AuthToken;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        public string ProcessTransactionResponse(IRestResponse response)
        {
            try
            {
                var deserializer = new JsonDeserializer();

                var transactionResponse = deserializer.Deserialize<DalmeroBaseResponse>(response);

                return transactionResponse.Uti;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Maps a final transaction reply onto the till's result. An EFT exception, such as the
        /// response-code error thrown on purpose, passes through; any other is wrapped as a communication error.
        /// </summary>
        public TransactionResponse ProcessTransactionResponse(IRestResponse response, BaseRequest request)
        {
            try
            {
                var deserializer = new JsonDeserializer();

                var transactionResponse = deserializer.Deserialize<DalmeroBaseResponse>(response);

                var webLinkResponse = new TransactionResponse(request);

                // The response code is checked before any field is copied, so an Error code throws
                // with nothing mapped. Any other non-null code is kept in EftMessage, and a null
                // code leaves EftMessage unset.
                if (transactionResponse.ResponseCode != null)
                {
                    ProcessDalmeroResponseCode(transactionResponse);
                    webLinkResponse.EftMessage = "DalmeroResponseCode: " + transactionResponse.ResponseCode;
                }

                // The till's transaction id comes from the request, not the reply. The EFT id is
                // the reply's uti and the additional id is its retrieval reference number.
                webLinkResponse.Ids.TransactionId = request.TransactionId;
                webLinkResponse.Ids.EFTTransactionId = transactionResponse.Uti;
                webLinkResponse.Ids.AdditionalId = transactionResponse.RetrievalReferenceNumber;

                webLinkResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(transactionResponse.TransCurrencyCode);
                // Reply amounts are in minor units.
                webLinkResponse.AmountBreakdown.TotalAmount = ((transactionResponse.AmountTrans + (transactionResponse.AmountGratuity + transactionResponse.AmountCashback)) / 100m);
                // With amountTrans 950, amountGratuity 100 and amountCashback 200, the total above
                // is (950 + 300) / 100 = 12.50, with cashback 2.00 and tip 1.00. This undoes the
                // split the request handler made when sending the sale.
                webLinkResponse.AmountBreakdown.CashbackAmount = (transactionResponse.AmountCashback / 100m);
                webLinkResponse.AmountBreakdown.TipAmount = (transactionResponse.AmountGratuity / 100m);

                webLinkResponse.CardDetails.CardIssuer = GetCardIssuer(transactionResponse.CardTypeExtra, transactionResponse.CardScheme);
                webLinkResponse.CardDetails.CardExpiryDate = transactionResponse.CardExpiryDate;
                webLinkResponse.CardDetails.CardNumber = transactionResponse.CardPan;

                webLinkResponse.TransactionType = GetTransType(transactionResponse.TransType);
                webLinkResponse.TenderType = GetTenderType(transactionResponse.CardType);
                webLinkResponse.VerificationMethod = GetVerificationMethod(transactionResponse.CvmPinVerified, transactionResponse.CvmSigRequired, transactionResponse.CardType);

                // Both receipts take their Mandatory flag from the same customer-receipt check,
                // run on the response as filled so far. At this point ResultCode and
                // AuthorizationStatus are not yet set, and the merchant receipt's check runs
                // before CustomerReceipt is assigned.
                if (transactionResponse.MerchantReceipt != null)
                {
                    webLinkResponse.MerchantReceipt = GetReceipt(transactionResponse.MerchantReceipt, ReceiptType.Merchant);
                    webLinkResponse.MerchantReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(webLinkResponse);
                }

                if (transactionResponse.CardholderReceipt != null)
                {
                    webLinkResponse.CustomerReceipt = GetReceipt(transactionResponse.CardholderReceipt, ReceiptType.Customer);
                    webLinkResponse.CustomerReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(webLinkResponse);
                }

                // TransApproved wins over TransCancelled, and a reply with neither is a decline.
                // ResultCode is Success in all three cases, so only AuthorizationStatus carries
                // the outcome.
                if (transactionResponse.TransApproved)
                {
                    webLinkResponse.ResultCode = ResultCode.Success;
                    webLinkResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                }
                else if(transactionResponse.TransCancelled)
                {
                    webLinkResponse.ResultCode = ResultCode.Success;
                    webLinkResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                }
                else
                {
                    webLinkResponse.ResultCode = ResultCode.Success;
                    webLinkResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                }
                return webLinkResponse;
            }
            catch (EFTException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        public ReportResponse ProcessReportResponse(IRestResponse response)
        {
            try
            {
                var deserializer = new JsonDeserializer();

                // A null receipt list makes GetReceipt throw, and the catch below wraps that as
                // UnableToProcessResponse.
                var reportResponse = deserializer.Deserialize<DalmeroReportResponse>(response);

                // Any report type other than ZReport, including an unknown one, is labelled an
                // X report receipt.
                if(reportResponse.ReportType == ReceiptType.ZReport.ToString())
                {
                    return new ReportResponse()
                    {
                        Receipt = GetReceipt(reportResponse.Receipt, ReceiptType.ZReport)
                    };
                }
                else
                {
                    return new ReportResponse()
                    {
                        Receipt = GetReceipt(reportResponse.Receipt, ReceiptType.XReport)
                    };
                }
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Maps known numeric card type codes to an issuer name, for example 400 to VISA; any other
        /// code, including null, falls back to the reply's card scheme.
        /// </summary>
        private string GetCardIssuer(string cardTypeExtra, string cardSchema)
        {
            switch (cardTypeExtra)
            {
                case "240":
                    return "VISA Electron";
                case "250":
                    return "Maestro";
                case "260":
                    return "Landsbankinn debit";
                case "400":
                    return "VISA";
                case "500":
                    return "Mastercard";
                case "530":
                    return "Amex";
                default:
                    return cardSchema;
            }
        }

        /// <summary>
        /// Approval returns at once and Error throws. Every other code, listed or not, ends the
        /// method with no effect, which leaves the outcome to the reply's approval flags.
        /// </summary>
        private void ProcessDalmeroResponseCode(DalmeroBaseResponse dalmeroBaseResponse)
        {
            if (dalmeroBaseResponse.ResponseCode == DalmeroResponseCode.Approval)
            {
                return;
            }

            if(dalmeroBaseResponse.ResponseCode == DalmeroResponseCode.Error)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "DalmeroResponseCode: " + dalmeroBaseResponse.ResponseCode);
            }
        }

        private TransactionType GetTransType(string transType)
        {
            // A cashback transaction is reported as a purchase, like a sale. Unknown types become
            // Unknown.
            if (transType == DalmeroTransactionType.Sale || transType == DalmeroTransactionType.Cashback)
            {
                return TransactionType.Purchase;
            }
            else if (transType == DalmeroTransactionType.Refund)
            {
                return TransactionType.Refund;
            }
            else if (transType == DalmeroTransactionType.Reversal)
            {
                return TransactionType.Void;
            }
            else
            {
                return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Only the exact string MANUAL counts as MOTO; every other card type, including null, is
        /// reported as Credit.
        /// </summary>
        private TenderType GetTenderType(string cardType)
        {
            if (cardType == "MANUAL")
            {
                return TenderType.MOTO;
            }
            else
            {
                return TenderType.Credit;
            }
        }

        /// <summary>
        /// The checks are ordered so that PIN wins over signature, which wins over manual entry.
        /// When none of them applies, the result defaults to None.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(bool pinVerified, bool signatureRequired, string cardType)
        {
            // Any verified PIN is reported as OnlinePIN; this method has no offline PIN outcome.
            if (pinVerified)
            {
                return EFTVerificationMethod.OnlinePIN;
            }
            else if (signatureRequired)
            {
                return EFTVerificationMethod.Signature;
            }
            else if (cardType == "MANUAL")
            {
                return EFTVerificationMethod.CNP;
            }
            return EFTVerificationMethod.None;
        }

        /// <summary>
        /// Copies each line into the receipt in order and builds a newline-joined copy that is used
        /// only for the trace log. The list must not be null: the transaction path checks for null
        /// before calling, while the report path relies on its own catch.
        /// </summary>
        private Receipt GetReceipt(List<string> dalmeroReceipt, ReceiptType type)
        {
            var receipt = new Receipt(type);

            string resultTest = "";

            foreach (var dalmeroLine in dalmeroReceipt)
            {
                receipt.Lines.Add(new ReceiptLine() { Line = dalmeroLine });
                resultTest += dalmeroLine + "\n";
            }

            _pluginLogger.Log(LoggingLevel.TRACE, "Receipt:\n" + resultTest);

            return receipt;
        }

        /// <summary>
        /// Statuses holds the status objects as JSON array text. All square brackets are stripped
        /// and the text is split on }, which drops the closing brace of every object but the last,
        /// so the brace is put back below. For example [{a},{b}] becomes {a},{b}, splits into {a
        /// and {b}, and {a gets its brace back. This relies on each status being a flat object with
        /// no brackets or }, inside its values.
        /// </summary>
        private void DisplayStatusMessage(IRestResponse response)
        {
            string statuses = new JsonDeserializer().Deserialize<DalmeroBaseResponse>(response).Statuses.Replace("[", string.Empty).Replace("]", string.Empty);

            var separatingStrings = new[] { "}," };

            var states = statuses.Split(separatingStrings, System.StringSplitOptions.RemoveEmptyEntries);

            // Parsing happens only when the reply lists more statuses than have been published. In
            // that case every status is parsed again, and only descriptions not yet in the list
            // are logged, recorded and published, in reply order. For example, with two
            // descriptions recorded and three statuses listed, only the third is published.
            if (states.Length > statusList.Count)
            {
                foreach (var state in states)
                {
                    string fixedKosher;

                    if (!state.Contains("}"))
                    {
                        fixedKosher = state + "}";
                    }
                    else
                    {
                        fixedKosher = state;
                    }

                    var processed = ProcessStatusResponse(fixedKosher);

                    if (!statusList.Contains(processed.StatusDescription))
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, fixedKosher);
                        statusList.Add(processed.StatusDescription);
                        PublishProgressUpdate(processed.StatusDescription);
                    }
                }
            }
        }
    }
}
