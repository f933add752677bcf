/*
 * Turns XML replies from a payment terminal, each rooted at a RESPONSE element, into the
 * platform's transaction, card-read, report and cancel results. ProcessResponse is the core path:
 * it reads a result code and lets ProcessResultCode throw for a few codes. It then fills the
 * caller's TransactionResponse with amounts, identifiers, status, card data, signature,
 * verification method, receipts and tag data. ProcessGetTransactionResponse wraps it and then sets
 * the transaction type from the COMMAND element. The private mapping helpers send unknown codes
 * and strings to default values such as Error, None or Unknown rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Point.Standard.COM
{
    internal class ResponseHandler
    {
        /// <summary>
        /// Every entry point is static, so they reach the private instance helpers below through
        /// this one instance; the class declares no instance fields, so it carries no state between
        /// calls.
        /// </summary>
        private static readonly ResponseHandler responseHandler = new ResponseHandler();

        /// <summary>
        /// ProcessResponse gets an empty client id here, so a reply with no INVOICE element ends
        /// with an empty TransactionId. Each case assigns its type after ProcessResponse returns,
        /// which replaces the type ProcessResponse derived from COMMAND. For example CREDIT becomes
        /// Refund here, although GetTransactionType maps only SALE, REFUND and VOID. Unknown or
        /// missing commands keep whatever ProcessResponse set.
        /// </summary>
        public static TransactionResponse ProcessGetTransactionResponse(XDocument deviceResponse,
            PluginLogger pluginLogger)
        {
            // command is null when RESPONSE or COMMAND is absent, and a null command goes to the
            // default case.
            var command = deviceResponse.Element("RESPONSE")?.Element("COMMAND")?.Value;

            var transactionResponse = new TransactionResponse();
            switch (command)
            {
                case "SALE":
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    transactionResponse.TransactionType = TransactionType.Purchase;
                    break;

                case "CREDIT":
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    transactionResponse.TransactionType = TransactionType.Refund;
                    break;

                case "VOID":
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    transactionResponse.TransactionType = TransactionType.Void;
                    break;

                case "AUTH":
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    transactionResponse.TransactionType = TransactionType.PreAuth;
                    break;

                case "COMPLETE":
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    transactionResponse.TransactionType = TransactionType.FinalizePreAuth;
                    break;

                default:
                    ProcessResponse(ref transactionResponse, deviceResponse, "", pluginLogger);
                    break;
            }

            return transactionResponse;
        }

        /// <summary>
        /// The response is filled in place, so the caller must pass an object whose Ids and
        /// CardDetails already exist; only AdditionalData is created here when null. A code from
        /// RESULT_CODE or STATUS_CODE selects the full parse, and without one the response is
        /// marked as an error with a message.
        /// </summary>
        public static void ProcessResponse(ref TransactionResponse response, XDocument responseXml, string clientId,
            PluginLogger pluginLogger)
        {
            try
            {
                // Only the length of the XML is logged, not its content.
                pluginLogger.Log(LoggingLevel.TRACE, "ProcessResponse: XML length=" + (responseXml != null ? responseXml.ToString().Length.ToString() : null));
                var resultCode = responseXml?.Element("RESPONSE")?.Element("RESULT_CODE")?.Value;
                var responseData = responseXml?.Element("RESPONSE")?.Element("RESPONSE_TEXT")?.Value;

                // STATUS_CODE is read only when RESULT_CODE is missing or empty. If RESULT_CODE is
                // empty and STATUS_CODE is absent, resultCode ends null and the error branch runs.
                // If STATUS_CODE is present but empty, resultCode is "" and the full parse runs,
                // mapping to ResultCode.Error and AuthorizationStatus.None.
                if (String.IsNullOrEmpty(resultCode))
                    resultCode = responseXml?.Element("RESPONSE")?.Element("STATUS_CODE")?.Value;

                if (resultCode != null)
                {
                    // This throws for the busy, no session, unsupported and gateway timeout codes
                    // before any field of the response is filled. The catch at the end of this
                    // method lets those exceptions through as they are.
                    ProcessResultCode(resultCode, pluginLogger);

                    var amountBreakdown = new AmountBreakdown();
                    var approvedAmount = AmountService.ParseAmount(responseXml
                        ?.Element("RESPONSE")?.Element("APPROVED_AMOUNT")?.Value);
                    var transAmount = AmountService.ParseAmount(responseXml
                            ?.Element("RESPONSE")?.Element("TRANS_AMOUNT")
                        ?.Value);

                    // Use TRANS_AMOUNT when APPROVED_AMOUNT is zero
                    if (approvedAmount == decimal.Zero && transAmount > decimal.Zero)
                    {
                        // Example: if APPROVED_AMOUNT parses to 0 and TRANS_AMOUNT to 12.50, the
                        // total is 12.50; if both are 0, or the approved amount is nonzero, the
                        // approved figure is kept.
                        amountBreakdown.TotalAmount = transAmount;
                    }
                    else
                    {
                        amountBreakdown.TotalAmount = approvedAmount;
                    }

                    // Cashback and tip are parsed only when their elements hold text; otherwise
                    // the breakdown keeps its own defaults.
                    var cashbackAmount = responseXml?.Element("RESPONSE")?.Element("CASHBACK_AMNT")?.Value ?? String.Empty;
                    if (!String.IsNullOrEmpty(cashbackAmount))
                    {
                        amountBreakdown.CashbackAmount = AmountService.ParseAmount(cashbackAmount);
                    }
                    var tipAmount = responseXml?.Element("RESPONSE")?.Element("TIP_AMOUNT")?.Value ?? String.Empty;
                    if (!String.IsNullOrEmpty(tipAmount))
                    {
                        amountBreakdown.TipAmount = AmountService.ParseAmount(tipAmount);
                    }

                    response.AmountBreakdown = amountBreakdown;

                    // Falls back to clientId only when INVOICE is absent; an empty INVOICE element
                    // gives an empty id.
                    response.Ids.TransactionId =
                        responseXml?.Element("RESPONSE")?.Element("INVOICE")?.Value ?? clientId;
                    response.Ids.EFTTransactionId =
                        responseXml?.Element("RESPONSE")?.Element("CTROUTD")?.Value ?? String.Empty;
                    // Gives an empty string when either part is missing; see GetUniversalTime.
                    response.Ids.TransactionDateTime = responseHandler.GetUniversalTime(
                        responseXml?.Element("RESPONSE")?.Element("TRANS_DATE")?.Value,
                        responseXml?.Element("RESPONSE")?.Element("TRANS_TIME")?.Value);
                    // Both mappings read the same code, so a reply can be a Success result with a
                    // Declined or Cancelled status: "6" gives Success with Declined, and "59001"
                    // gives Success with Cancelled.
                    response.AuthorizationStatus = responseHandler.MapIxdaraResultCodeToAuthorizationStatus(resultCode);
                    response.ResultCode = responseHandler.MapIxdaraResultCodeToResultCode(resultCode);
                    response.TenderType =
                        responseHandler.GetTenderType(responseXml?.Element("RESPONSE")
                            ?.Element("PAYMENT_TYPE")?.Value);
                    // The caller may overwrite this value, since ProcessGetTransactionResponse
                    // sets its own type afterwards.
                    response.TransactionType =
                        responseHandler.GetTransactionType(responseXml?.Element("RESPONSE")
                            ?.Element("COMMAND")?.Value);

                    response.CardDetails.CardNumber = responseXml?.Element("RESPONSE")?.Element("ACCT_NUM")?.Value ?? string.Empty;
                    response.CardDetails.CardIssuer = responseXml?.Element("RESPONSE")?.Element("PAYMENT_MEDIA")?.Value ?? string.Empty;
                    if (response.AdditionalData == null)
                        response.AdditionalData = new List<AdditionalData>();
                    response.AdditionalData.Add(new AdditionalData()
                    {
                        Key = "CARDHOLDER",
                        Value = responseXml?.Element("RESPONSE")?.Element("CARDHOLDER")?.Value ?? string.Empty
                    });
                    // The expiry is the month text followed by the year text, set only when the
                    // month is non-empty. Month "12" and year "27" give "1227", and a missing year
                    // leaves just the month.
                    if (!string.IsNullOrEmpty(responseXml?.Element("RESPONSE")?.Element("CARD_EXP_MONTH")?.Value))
                        response.CardDetails.CardExpiryDate =
                            responseXml?.Element("RESPONSE")?.Element("CARD_EXP_MONTH")?.Value +
                            responseXml?.Element("RESPONSE")?.Element("CARD_EXP_YEAR")?.Value;

                    response.Token = responseXml?.Element("RESPONSE")?.Element("CARD_TOKEN")?.Value?? string.Empty;

                    // The flag from the tuple feeds GetVerificationMethod below; a signature
                    // counts as present whenever either MIME type element has text.
                    var custSign = false;
                    (response.CustomerSignature, custSign) = ProcessSignatureResponse(responseXml);

                    // PIN is detected only by an exact, case-sensitive EMV_CVM value of "PIN".
                    var isPIN = (responseXml?.Element("RESPONSE")?.Element("EMV_CVM")?.Value ?? string.Empty).Equals("PIN");
                    var cardEntryMode = responseXml?.Element("RESPONSE")?.Element("CARD_ENTRY_MODE")?.Value ?? string.Empty;
                    response.VerificationMethod = responseHandler.GetVerificationMethod(
                        cardEntryMode, custSign, responseData, isPIN);

                    // With code "5" and text "APPROVAL" the message reads "(5) APPROVAL"; a
                    // missing RESPONSE_TEXT leaves "(5) ".
                    response.EftMessage = "(" + resultCode + ") " + responseData;

                    // The mandatory-print checks run here, after the status, result code, tender
                    // and card fields are set, and they receive the response in that state.
                    var receipts = responseHandler.ParseReceipts(responseXml,
                        ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(response),
                        ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response));
                    // When only one RECEIPT is present, ParseReceipts builds both types from it,
                    // so both properties get the same lines.
                    response.MerchantReceipt = receipts.Where(x => x.ReceiptType.Equals(ReceiptType.Merchant))
                        .FirstOrDefault();
                    response.CustomerReceipt = receipts.Where(x => x.ReceiptType.Equals(ReceiptType.Customer))
                        .FirstOrDefault();

                    // The list is non-empty whenever EMV tags exist or any of the six named fields
                    // has text. In that case a customer receipt is created if none was parsed, so
                    // the tags have a receipt to go on.
                    var TagValues = responseHandler.ReadTagElements(responseXml);
                    if (TagValues != null && TagValues.Count > 0)
                    {
                        if (response.CustomerReceipt == null)
                        {
                            response.CustomerReceipt = new Receipt(ReceiptType.Customer);
                        }

                        // This replaces, rather than merges with, any AdditionalData the receipt
                        // already held.
                        response.CustomerReceipt.AdditionalData = TagValues;
                    }
                }
                else
                {
                    // Reached when neither code element yields a value, including for a null
                    // document. The message comes from a root Error element, then RESPONSE_TEXT,
                    // then a fixed text.
                    var eftMessage =
                        responseXml?.Element("Error")?.Element("Message")?.Value ??
                        responseXml?.Element("RESPONSE")?.Element("RESPONSE_TEXT")?.Value??
                        "MelveDexIxdaRaPoint PairDevice POINT response was NULL or malformed";
                    response.Ids.TransactionId = clientId;
                    response.AuthorizationStatus = AuthorizationStatus.None;
                    response.ResultCode = ResultCode.Error;
                    response.EftMessage = eftMessage;
                }
            }
            catch (Exception ex) when (!(ex is EngineException) || ex is EFTArgumentException)
            {
                // Non-engine exceptions and EFTArgumentException are wrapped here, with the
                // original kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", ex);
            }
        }

        /// <summary>
        /// Only RESULT_CODE "-1" with a non-empty SECONDARY_DATA gives a specific text. "0", "1"
        /// and "2" map to the three messages, while any other value and every other result code
        /// give "Cancel error". For example "-1" with "2" returns "No transaction to cancel".
        /// </summary>
        public static string GetCancelResponseDisplayString(XDocument responseXml)
        {
            var resultCode = responseXml?.Element("RESPONSE")?.Element("RESULT_CODE")?.Value;
            if (!String.IsNullOrEmpty(resultCode) && resultCode.Equals("-1"))
            {
                var secondaryData = responseXml?.Element("RESPONSE")?.Element("SECONDARY_DATA")?.Value;
                if (!String.IsNullOrEmpty(secondaryData))
                {
                    switch (secondaryData)
                    {
                        case "0":
                            return "Cancelled";
                        case "1":
                            return "Cancel not allowed";
                        case "2":
                            return "No transaction to cancel";
                        default:
                            return "Cancel error";
                    }
                }
            }
            return "Cancel error";
        }

        /// <summary>
        /// Either MIME_TYPE or MIMETYPE marks a signature as present, with MIME_TYPE read first;
        /// SIGNATUREDATA may then be empty. Without a MIME type the default Signature is returned
        /// with false.
        /// </summary>
        public static (Signature signature, bool present) ProcessSignatureResponse(XDocument responseXml)
        {
            var signature = new Signature();
            var signPresent = false;

            var mimeType = responseXml?.Element("RESPONSE")?.Element("MIME_TYPE")?.Value ??
                           responseXml?.Element("RESPONSE")?.Element("MIMETYPE")?.Value ??
                           string.Empty;
            if (mimeType.Length > 0)
            {
                signature = new Signature(
                    responseXml?.Element("RESPONSE")?.Element("SIGNATUREDATA")?.Value ??
                    string.Empty, mimeType);
                signPresent = true;
            }
            return (signature, signPresent);
        }

        /// <summary>
        /// Returns normally for a null code and for every code other than the five listed, so
        /// callers go on to parse the reply; 59005 and 59006 share one exception. Each listed code
        /// is logged before the throw.
        /// </summary>
        public static void ProcessResultCode(string resultCode, PluginLogger pluginLogger)
        {
            switch (resultCode)
            {
                case "59002":
                    pluginLogger.Log(LoggingLevel.INFO, "Terminal is busy, its OK to try again");
                    throw new EAException(EAException.EAErrorCode.DeviceIsBusy,
                        "Terminal is busy, its OK to try again");
                case "59004":
                    pluginLogger.Log(LoggingLevel.ERROR, "No active session");
                    throw new EFTException(EFTException.EFTErrorCode.NoSession, "No active session");
                case "59005":
                case "59006":
                    pluginLogger.Log(LoggingLevel.ERROR, "Command not supported");
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Command not supported");
                case "59026":
                    pluginLogger.Log(LoggingLevel.ERROR, "Response timeout with  [api.vfipayna.com] (59026)");
                    throw new EFTException(EFTException.EFTErrorCode.HostConnection,
                        "Terminal timed out when communicating with the gateway, please do a recovery of last transaction");
            }
        }

        /// <summary>
        /// Success needs RESULT to be exactly "OK". Anything else, including a null document, logs
        /// RESPONSE_TEXT and returns an error result with an unknown entry method.
        /// </summary>
        public static CardReadDetails ProcessCardDataResponse(XDocument responseXml, PluginLogger pluginLogger)
        {
            var keyValuePairs = new Dictionary<string, string>();
            pluginLogger.Log(LoggingLevel.DEBUG, string.Format("ProcessCardDataResponse: XML length={0}", responseXml?.ToString().Length));
            var result = responseXml?.Element("RESPONSE")?.Element("RESULT")?.Value;
            var responseText = responseXml?.Element("RESPONSE")?.Element("RESPONSE_TEXT")?.Value;
            if (result == null || !result.Equals("OK"))
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Error when reading the card details, response=" + responseText);
                return new CardReadDetails {ResultCode = ResultCode.Error, EntryMethod = EntryMethod.Unknown};
            }

            var cardDetails = new CardReadDetails();
            if (responseXml != null)
            {
                cardDetails.ResultCode = ResultCode.Success;
                cardDetails.CardNumber = responseXml?.Element("RESPONSE")?.Element("ACCT_NUM")?.Value;
                // String concatenation treats a missing part as empty, so a missing month and year
                // give "" rather than null.
                cardDetails.CardExpiryDate = responseXml?.Element("RESPONSE")?.Element("CARD_EXP_MONTH")?.Value +
                                             responseXml?.Element("RESPONSE")?.Element("CARD_EXP_YEAR")?.Value;
                cardDetails.EntryMethod =
                    responseHandler.GetEntryMethod(responseXml?.Element("RESPONSE")?.Element("CARD_ENTRY_MODE")?.Value);
                // Every child of RESPONSE except the five status elements is copied by name into
                // the dictionary. A repeated element name makes Dictionary.Add throw, and this
                // method has no catch.
                foreach (var element in responseXml.Element("RESPONSE").Elements())
                {
                    if (!element.Name.ToString().Equals("RESPONSE_TEXT") &&
                        !element.Name.ToString().Equals("RESULT") &&
                        !element.Name.ToString().Equals("RESULT_CODE") &&
                        !element.Name.ToString().Equals("TERMINATION_STATUS") &&
                        !element.Name.ToString().Equals("COUNTER"))
                        keyValuePairs.Add(element.Name.ToString(), element.Value);
                }

                cardDetails.KeyValuePairs = keyValuePairs;
            }

            return cardDetails;
        }

        /// <summary>
        /// A RESULT of "ERROR" throws only for the codes ProcessResultCode knows. Other error codes
        /// fall through and build a receipt from whatever records are present.
        /// </summary>
        public static ReportResponse ProcessReportResponse(XDocument responseXml, ReceiptType receiptType,
            PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, string.Format("ProcessReportResponse: XML length={0}", responseXml?.ToString().Length));
            var response = new ReportResponse();
            var result = responseXml?.Element("RESPONSE")?.Element("RESULT")?.Value;
            if (result != null && result.Equals("ERROR"))
            {
                ProcessResultCode(responseXml?.Element("RESPONSE")?.Element("RESULT_CODE")?.Value, pluginLogger);
            }
            // Lines are collected in three groups and joined in this order: plain elements first,
            // then the search-field group, then the record group, with each group headed by its
            // title line.
            var receipt = new Receipt(receiptType);
            var firstPart = new List<ReceiptLine>();
            var secondPart = new List<ReceiptLine>();

            // Only children of RECORDS elements are read. RECORD and SEARCHFIELDS children become
            // "name:value" lines, so an element AMOUNT with value 5.00 becomes "AMOUNT:5.00".
            foreach (var element in responseXml.Element("RESPONSE")?.Elements("RECORDS").Elements())
            {
                if (element.Name.ToString().Equals("RECORD"))
                {
                    firstPart.Add(new ReceiptLine {Line = "Record"});
                    foreach (var txn in element.Elements())
                    {
                        firstPart.Add(new ReceiptLine {Line = string.Format("{0}:{1}", txn.Name, txn.Value)});
                    }
                }
                else if (element.Name.ToString().Equals("SEARCHFIELDS"))
                {
                    secondPart.Add(new ReceiptLine {Line = "Search Fields"});
                    foreach (var txn in element.Elements())
                    {
                        secondPart.Add(new ReceiptLine {Line = string.Format("{0}:{1}", txn.Name, txn.Value)});
                    }
                }
                else
                    receipt.Lines.Add(new ReceiptLine {Line = string.Format("{0}:{1}", element.Name, element.Value)});
            }

            receipt.Lines.AddRange(secondPart);
            receipt.Lines.AddRange(firstPart);
            response.Receipt = receipt;
            return response;
        }

        /// <summary>
        /// Returns Tags objects for the customer receipt's AdditionalData. Full EMV tag elements
        /// are copied only when EMV_TAG_4F has text; the six named fields are added afterwards in
        /// every case.
        /// </summary>
        List<object> ReadTagElements(XDocument responseXml)
        {
            var taglist = new List<object>();

            if (!string.IsNullOrEmpty(
                responseXml?.Element("RESPONSE")?.Element("EMV_TAG_4F")?.Value))
            {
                foreach (var element in responseXml.Element("RESPONSE").Elements())
                {
                    // Contains matches the marker anywhere in the name, and tags are copied in
                    // document order.
                    if (element.Name.ToString().Contains("EMV_TAG_"))
                        taglist.Add(new Tags()
                        {
                            Id = element.Name.ToString(),
                            Value = element.Value
                        });
                }
            }

            // These fields are stored with the same prefix, so AUTH_CODE becomes
            // "EMV_TAG_AUTH_CODE" alongside the real tags.
            AdditionalTagValues(ref taglist, responseXml, "AUTH_CODE");
            AdditionalTagValues(ref taglist, responseXml, "TRANS_DATE");
            AdditionalTagValues(ref taglist, responseXml, "TRANS_TIME");
            AdditionalTagValues(ref taglist, responseXml, "APPROVED_AMOUNT");
            AdditionalTagValues(ref taglist, responseXml, "ACCT_NUM");
            AdditionalTagValues(ref taglist, responseXml, "CARDHOLDER");

            return taglist;
        }

        /// <summary>
        /// Adds an entry only when the upper-cased key names an element with non-empty text;
        /// missing and empty elements add nothing.
        /// </summary>
        void AdditionalTagValues(ref List<object> taglist, XDocument responseXml, string key)
        {
            var value = responseXml?.Element("RESPONSE")?.Element(key.ToUpper())?.Value;
            if (value != null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    taglist.Add(new Tags()
                    {
                        Id = "EMV_TAG_" + key.ToUpper(),
                        Value = value
                    });
                }
            }
        }

        /// <summary>
        /// With two or more RECEIPT elements the first is taken as merchant and the second as
        /// customer, and any beyond the second are ignored. With exactly one, that same element
        /// feeds both a customer and a merchant receipt, customer first in the list. No
        /// RECEIPT_DATA, or no RECEIPT under it, gives an empty list.
        /// </summary>
        private List<Receipt> ParseReceipts(XDocument responseXml, bool mandatoryCustomerReceipt,
            bool mandatoryMerchantReceipt)
        {
            var receipts = new List<Receipt>();
            var receiptXml = responseXml?.Element("RESPONSE")?.Element("RECEIPT_DATA")?.Elements("RECEIPT");

            if (receiptXml == null)
                return receipts;

            // The elements are read into a list once, so the count and indexed reads below all
            // work on the same list.
            var rxml = receiptXml.ToList<XElement>();

            if (rxml.Count() == 0)
                return receipts;

            if (rxml.Count() > 1)
            {
                var merchantReceipt = rxml.ElementAt(0);
                var merchant = this.ConstructReceipt(ReceiptType.Merchant,
                    merchantReceipt.Elements("TEXTLINE"), mandatoryMerchantReceipt);
                receipts.Add(merchant);

                var customerReceipt = rxml.ElementAt(1);
                var customer = this.ConstructReceipt(ReceiptType.Customer,
                    customerReceipt.Elements("TEXTLINE"), mandatoryCustomerReceipt);
                receipts.Add(customer);
            }
            else
            {
                var customerReceipt = rxml.ElementAt(0);
                var customer = this.ConstructReceipt(ReceiptType.Customer,
                    customerReceipt.Elements("TEXTLINE"), mandatoryCustomerReceipt);
                receipts.Add(customer);
                var merchantReceipt = rxml.ElementAt(0);
                var merchant = this.ConstructReceipt(ReceiptType.Merchant,
                    merchantReceipt.Elements("TEXTLINE"), mandatoryMerchantReceipt);
                receipts.Add(merchant);
            }

            return receipts;
        }

        private Receipt ConstructReceipt(ReceiptType receiptType, IEnumerable<XElement> receiptLinesXML,
            bool mandatory)
        {
            // Each TEXTLINE's text becomes one receipt line, in document order, and the mandatory
            // flag is passed to the receipt as given.
            var receipt = new Receipt(receiptType, mandatory);

            foreach (var receiptLine in receiptLinesXML)
            {
                receipt.Lines.Add(new ReceiptLine {Line = receiptLine.Value});
            }

            return receipt;
        }

        /// <summary>
        /// Codes not listed give None; for example "59049" gives TerminalOffline, while "0" gives
        /// None.
        /// </summary>
        private AuthorizationStatus MapIxdaraResultCodeToAuthorizationStatus(string resultCode)
        {
            switch (resultCode)
            {
                case "-1":
                    return AuthorizationStatus.Approved;
                case "4":
                    return AuthorizationStatus.Approved;
                case "5":
                    return AuthorizationStatus.Approved;
                case "6":
                    return AuthorizationStatus.Declined;
                case "7":
                    return AuthorizationStatus.Approved;
                case "10":
                    return AuthorizationStatus.Approved;
                case "56783":
                    return AuthorizationStatus.Declined;
                case "59001":
                    return AuthorizationStatus.Cancelled;
                case "59049":
                    return AuthorizationStatus.TerminalOffline;
                case "999998":
                    return AuthorizationStatus.Declined;
                default:
                    return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Any code not listed returns Error, so an unrecognised terminal code counts as a failure.
        /// "59049" counts as Success here while its status is TerminalOffline.
        /// </summary>
        private ResultCode MapIxdaraResultCodeToResultCode(string resultCode)
        {
            switch (resultCode)
            {
                case "-2":
                    return ResultCode.Error;
                case "-1":
                    return ResultCode.Success;
                case "0":
                    return ResultCode.Error;
                case "1":
                    return ResultCode.Success;
                case "2":
                    return ResultCode.Success;
                case "4":
                    return ResultCode.Success;
                case "5":
                    return ResultCode.Success;
                case "6":
                    return ResultCode.Success;
                case "7":
                    return ResultCode.Success;
                case "10":
                    return ResultCode.Success;
                case "17":
                    return ResultCode.Success;
                case "21":
                    return ResultCode.Success;
                case "22":
                    return ResultCode.Success;
                case "23":
                    return ResultCode.Error;
                case "24":
                    return ResultCode.Error;
                case "25":
                    return ResultCode.Error;
                case "93":
                    return ResultCode.Error;
                case "97":
                    return ResultCode.Error;
                case "1010":
                    return ResultCode.Error;
                case "2098":
                    return ResultCode.Error;
                case "2099":
                    return ResultCode.Error;
                case "2029999":
                    return ResultCode.Error;
                case "59001":
                    return ResultCode.Success;
                case "59049":
                    return ResultCode.Success;
                case "59050":
                    return ResultCode.Success;
                case "61001":
                    return ResultCode.Success;
                default:
                    return ResultCode.Error;
            }
        }

        /// <summary>
        /// Joins date and time with a space and parses them in the current culture. The result is
        /// treated as local time, converted to UTC and formatted in the current culture.
        /// Unparseable text makes DateTime.Parse throw, and ProcessResponse wraps that exception.
        /// </summary>
        private string GetUniversalTime(string date, string time)
        {
            if (string.IsNullOrEmpty(date) || string.IsNullOrEmpty(time))
                return string.Empty;
            var local = DateTime.Parse(date + " " + time);
            return local.ToUniversalTime().ToString();
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other or missing PAYMENT_TYPE gives Unknown.
        /// </summary>
        private TenderType GetTenderType(string paymentType)
        {
            switch (paymentType)
            {
                case "CREDIT":
                    return TenderType.Credit;
                case "DEBIT":
                    return TenderType.Debit;
                case "GIFT":
                    return TenderType.GiftCard;
                case "EBT":
                    return TenderType.EBT;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Only SALE, REFUND and VOID are recognised; other COMMAND values, including CREDIT, AUTH
        /// and COMPLETE, give Unknown here.
        /// </summary>
        private TransactionType GetTransactionType(string transactionType)
        {
            switch (transactionType)
            {
                case "SALE":
                    return TransactionType.Purchase;
                case "REFUND":
                    return TransactionType.Refund;
                case "VOID":
                    return TransactionType.Void;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// verification is the card entry mode text, and isOffline comes from a case-insensitive
        /// search for OFFLINE in the response text. Example: "Chip Read" with text "Approved
        /// Offline" and a signature gives OfflinePINAndSignature, and the same without OFFLINE
        /// gives OnlinePINAndSignature.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(string verification, bool isSignature,
            string responseText, bool isPIN)
        {
            var isOffline = false;
            if (!string.IsNullOrEmpty(responseText))
                isOffline = responseText.ToUpper().Contains("OFFLINE");

            switch (verification)
            {
                // Contact chip reads return a PIN method even when isPIN is false; only the
                // offline and signature flags choose among the four results.
                case "Chip Read":
                case "Chip Read - Contact":
                    if (isOffline && isSignature)
                        return EFTVerificationMethod.OfflinePINAndSignature;
                    else if (isOffline)
                        return EFTVerificationMethod.OfflinePIN;
                    else if (isSignature)
                        return EFTVerificationMethod.OnlinePINAndSignature;
                    else
                        return EFTVerificationMethod.OnlinePIN;

                // Contactless reads ignore the signature flag, and without PIN they give CTL.
                case "Contactless":
                case "Chip Read - Contactless":
                case "Mag Stripe - Contactless":
                    if (isPIN && isOffline)
                        return EFTVerificationMethod.OfflinePIN;
                    else if (isPIN)
                        return EFTVerificationMethod.OnlinePIN;
                    else
                        return EFTVerificationMethod.CTL;

                // Swipe and fallback reads ignore the PIN and offline flags.
                case "Swiped":
                case "FSwipe":
                case "Mag Stripe - Swipe":
                case "Mag Stripe - Fallback":
                    if (isSignature)
                        return EFTVerificationMethod.MagneticStripeAndSignature;
                    else
                        return EFTVerificationMethod.MagneticStripe;

                // Card-not-present entries return CNP whatever the flags are.
                case "Manual":
                case "Keyed":
                case "Token":
                    return EFTVerificationMethod.CNP;

                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Accepts both short codes and longer descriptive names for swipe and insert. TAP has only
        /// the short form, so a "Contactless" text returns Unknown, as does a missing mode.
        /// </summary>
        private EntryMethod GetEntryMethod(string entryMethod)
        {
            switch (entryMethod)
            {
                case "SWIPE":
                case "Mag Stripe - Swipe":
                    return EntryMethod.Swipe;
                case "INSERT":
                case "Chip Read - Contact":
                    return EntryMethod.Insert;
                case "TAP":
                    return EntryMethod.Tap;
                default:
                    return EntryMethod.Unknown;
            }
        }
    }
}
