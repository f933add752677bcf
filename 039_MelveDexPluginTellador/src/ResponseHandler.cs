/*
 * Turns the terminal's purchase, refund, void and inquiry replies into the point-of-sale
 * TransactionResponse. Each Process method throws an EFTException for a null reply or one with no
 * transaction type. It then copies the ids, card details, amounts and status, maps the reply's
 * strings to domain enums through the private helpers, and builds merchant and customer receipts.
 * Purchase, refund and void start the response from their request; inquiry takes its ids from the
 * stored last transaction when one is given. The receipt step reads the line width from the
 * settings service, which only the two-argument constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVia.Models;
using TelreVia.Models.Bnpl;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Tellador.Services;

namespace MelveDex.Plugin.Tellador
{
    class ResponseHandler : IResponseHandler
    {
        /// <summary>
        /// Read only for ReceiptLineWidth when receipts are built.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;


        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
        }
        /// <summary>
        /// Sets only the logger; GetCurrencyCode and the static helpers need nothing more.
        /// </summary>
        public ResponseHandler(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }
        public TransactionResponse ProcessPurchaseResponse(PaymentResponseVm? response, PurchaseRequest purchaseRequest)
        {
            // The response is seeded from the request before the reply is checked, but it is
            // discarded whenever one of the checks below throws.
            TransactionResponse responseToOS = new TransactionResponse(purchaseRequest);

            // handle exceptions to be visible in the app
            if (response == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: ");

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
            }
            // A body with no transaction type counts as a failure the terminal reported, and its
            // status description becomes the exception message shown in the app.
            if (response.body.transactionType == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.header.status.statusDesc);

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, response.header.status.statusDesc);
            }

            // TransactionId echoes the POS id from the request. EFTTransactionId is the terminal's
            // reference, the same value EFTService stores after the call.
            responseToOS.Ids.TransactionId = purchaseRequest.TransactionId ?? string.Empty;
            responseToOS.Ids.EFTTransactionId = response.body.telladorReference ??string.Empty;
            responseToOS.Ids.TransactionDateTime = response.header.serverTimestamp ?? string.Empty;

            responseToOS.CardDetails.CardNumber = response.body.receiptInfo?.cardInfo?.cardAcctId ?? string.Empty;
            responseToOS.CardDetails.CardIssuer = response.body.paymentOption ?? string.Empty;
            responseToOS.CardDetails.CardIssuerId = response.body.receiptInfo?.cardInfo?.appID ?? string.Empty;

            // A missing amount becomes zero. The value is taken as the terminal reports it, with
            // no unit scaling here.
            responseToOS.AmountBreakdown.TotalAmount = response.body.amount.HasValue? Convert.ToDecimal(response.body.amount): decimal.Zero;
            responseToOS.AmountBreakdown.TipAmount = Convert.ToDecimal(response.body.tips);
            responseToOS.AmountBreakdown.CurrencyCode = GetCurrencyCode(response.body.currency??string.Empty);

            // Only status code 1 maps to Approved; see GetAuthStatus.
            responseToOS.AuthorizationStatus = GetAuthStatus(response.header.status.statusCode);
            responseToOS.EftMessage = response.header.status?.statusDesc ?? string.Empty;
            responseToOS.VerificationMethod = GetVerificationMethod(response.body.receiptInfo?.pinMode ?? string.Empty);
            responseToOS.TransactionType = GetTransType(response.body.transactionType);
            responseToOS.TenderType = GetTenderType(response.body.paymentOption??string.Empty);


            // This comparison is exact and case-sensitive. For the VALU option the total is
            // replaced by bnplInfo's productPrice entry and every bnplInfo entry is passed on as
            // additional data. GetTenderType above has already mapped VALU to Installments.
            if (response.body.paymentOption == "VALU")
            {
                responseToOS.AmountBreakdown.TotalAmount = Convert.ToDecimal(response.body.bnplInfo["productPrice"]);
                responseToOS.AdditionalData = GetAdditionalData(response.body.bnplInfo);
            }


            // The merchant copy is built before the customer copy, both at the ReceiptLineWidth
            // setting, which the plugin settings start at 40.
            IReceiptHandler receiptHandler = new ReceiptHandler();

            responseToOS.MerchantReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Merchant,
                             _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

             responseToOS.CustomerReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Customer,
                 _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

             // Both receipts are logged in full at DEBUG level, customer copy first.
             _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.CustomerReceipt.GetReceiptText());
             _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.MerchantReceipt.GetReceiptText());

             return responseToOS;
        }

        /// <summary>
        /// Follows the same steps as the purchase mapping, with two differences: the tip comes from
        /// receiptInfo (zero when receiptInfo or its tips is missing), and there is no VALU
        /// handling.
        /// </summary>
        public TransactionResponse ProcessRefundResponse(RefundResponseVm response, RefundRequest refundRequest)
        {
            TransactionResponse responseToOS = new TransactionResponse(refundRequest);

            // handle exceptions to be visible in the app
            if (response == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Refund exception: ");

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
            }

            if (response.body.transactionType == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.header.status.statusDesc);

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, response.header.status.statusDesc);
            }

            responseToOS.Ids.TransactionId = refundRequest.TransactionId ?? string.Empty;
            responseToOS.Ids.EFTTransactionId = response.body.telladorReference ?? string.Empty;
            responseToOS.Ids.TransactionDateTime = response.header.serverTimestamp ?? string.Empty;

            responseToOS.CardDetails.CardNumber = response.body.receiptInfo?.cardInfo?.cardAcctId ?? string.Empty;
            responseToOS.CardDetails.CardIssuer = response.body.paymentOption ?? string.Empty;
            responseToOS.CardDetails.CardIssuerId = response.body.receiptInfo?.cardInfo?.appID ?? string.Empty;

            responseToOS.AmountBreakdown.TotalAmount = response.body.amount != null ? Convert.ToDecimal(response.body.amount) : decimal.Zero;
            responseToOS.AmountBreakdown.TipAmount = Convert.ToDecimal(response.body.receiptInfo?.tips ?? 0);
            responseToOS.AmountBreakdown.CurrencyCode = GetCurrencyCode(response.body.currency??string.Empty);
            responseToOS.AuthorizationStatus = GetAuthStatus(response.header.status.statusCode);

            responseToOS.EftMessage = response.header.status?.statusDesc ?? string.Empty;
            responseToOS.VerificationMethod = GetVerificationMethod(response.body.receiptInfo?.pinMode ?? string.Empty);
            responseToOS.TransactionType = GetTransType(response.body.transactionType);
            responseToOS.TenderType = GetTenderType(response.body.paymentOption ?? string.Empty);

            IReceiptHandler receiptHandler = new ReceiptHandler();
            responseToOS.MerchantReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Merchant,
                _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

            responseToOS.CustomerReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Customer,
                _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

            _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.CustomerReceipt.GetReceiptText());
            _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.MerchantReceipt.GetReceiptText());

            return responseToOS;
        }

        /// <summary>
        /// Same as refund, except no tip amount is set, so TipAmount keeps whatever a new
        /// TransactionResponse starts with.
        /// </summary>
        public TransactionResponse ProcessVoidResponse(VoidResponseVm response, VoidRequest voidRequest)
        {
            TransactionResponse responseToOS = new TransactionResponse(voidRequest);

            // handle exceptions to be visible in the app
            if (response == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void exception: ");

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
            }

            if (response.body.transactionType == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.header.status.statusDesc);

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, response.header.status.statusDesc);
            }

            responseToOS.Ids.TransactionId = voidRequest.TransactionId ?? string.Empty;
            responseToOS.Ids.EFTTransactionId = response.body.telladorReference ?? string.Empty;
            responseToOS.Ids.TransactionDateTime = response.header.serverTimestamp ?? string.Empty;

            responseToOS.CardDetails.CardNumber = response.body.receiptInfo?.cardInfo?.cardAcctId ?? string.Empty;
            responseToOS.CardDetails.CardIssuer = response.body.paymentOption ?? string.Empty;
            responseToOS.CardDetails.CardIssuerId = response.body.receiptInfo?.cardInfo?.appID ?? string.Empty;

            responseToOS.AmountBreakdown.TotalAmount = response.body.amount.HasValue ? Convert.ToDecimal(response.body.amount) : decimal.Zero;
            responseToOS.AmountBreakdown.CurrencyCode = GetCurrencyCode(response.body.currency ?? string.Empty);
            responseToOS.AuthorizationStatus = GetAuthStatus(response.header.status.statusCode);

            responseToOS.EftMessage = response.header.status?.statusDesc ?? string.Empty;
            responseToOS.VerificationMethod = GetVerificationMethod(response.body.receiptInfo?.pinMode ?? string.Empty);
            responseToOS.TransactionType = GetTransType(response.body.transactionType);
            responseToOS.TenderType = GetTenderType(response.body.paymentOption ?? string.Empty);

            IReceiptHandler receiptHandler = new ReceiptHandler();
            responseToOS.MerchantReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Merchant,
                            _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
            responseToOS.CustomerReceipt = receiptHandler.CreateReceipt(response.body, response.header, ReceiptType.Customer,
                            _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
            _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.CustomerReceipt.GetReceiptText());
            _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.MerchantReceipt.GetReceiptText());

            return responseToOS;
        }

        public TransactionResponse ProcessPaymentInquiryResponse(PaymentInquiryResponseVm? response,StoreData? lastTransaction)
        {
            // No request is available here, so the response starts empty and its ids can come only
            // from lastTransaction.
            TransactionResponse responseToOS = new TransactionResponse();

            // The reply is logged before it is checked, so rejected replies also appear in the
            // log.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"ProcessPaymentInquiryResponse response: {response}");
            // handle exceptions to be visible in the app
            if (response == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void exception: ");

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
            }

            if (response.body.transactionType == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.header.status.statusDesc);

                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, response.header.status.statusDesc);
            }

            // The stored OrderId, which holds the POS id, becomes Ids.TransactionId, and the
            // stored TransactionId, which holds the terminal reference, becomes EFTTransactionId.
            // With null, as passed by GetTransactionAsync, neither id is set.
            if (lastTransaction != null)
            {
                responseToOS.Ids.TransactionId = lastTransaction.OrderId??String.Empty;
                responseToOS.Ids.EFTTransactionId = lastTransaction.TransactionId ?? string.Empty;
            }

            responseToOS.Ids.TransactionDateTime = response.header.serverTimestamp ?? string.Empty;

            responseToOS.CardDetails.CardNumber = response.body.receiptInfo?.cardInfo?.cardAcctId ?? string.Empty;
            responseToOS.CardDetails.CardIssuer = response.body.paymentOption ?? string.Empty;
            responseToOS.CardDetails.CardIssuerId = response.body.receiptInfo?.cardInfo?.appID ?? string.Empty;

            responseToOS.AmountBreakdown.TotalAmount = response.body.amount != null ? Convert.ToDecimal(response.body.amount) : decimal.Zero;
            responseToOS.AmountBreakdown.TipAmount = Convert.ToDecimal(response.body.receiptInfo?.tips ?? 0);
            responseToOS.AmountBreakdown.CurrencyCode = GetCurrencyCode(response.body.currency??string.Empty);
            responseToOS.AuthorizationStatus = GetAuthStatus(response.header.status.statusCode);

            responseToOS.EftMessage = response.header.status?.statusDesc ?? string.Empty;
            responseToOS.VerificationMethod = GetVerificationMethod(response.body.receiptInfo?.pinMode ?? string.Empty);
            responseToOS.TransactionType = GetTransType(response.body.transactionType);
            responseToOS.TenderType = GetTenderType(response.body.paymentOption ?? string.Empty);


            IReceiptHandler receiptHandler = new ReceiptHandler();
            // Inquiry replies use CreateInquiryReceipt rather than CreateReceipt, at the same line
            // width.
            responseToOS.MerchantReceipt = receiptHandler.CreateInquiryReceipt(response.body, response.header, ReceiptType.Merchant,
                _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
            responseToOS.CustomerReceipt = receiptHandler.CreateInquiryReceipt(response.body, response.header, ReceiptType.Customer,
                _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

                _pluginLogger.Log(LoggingLevel.DEBUG, "\n" + responseToOS.CustomerReceipt.GetReceiptText());
                _pluginLogger.Log(LoggingLevel.DEBUG,  "\n" + responseToOS.MerchantReceipt.GetReceiptText());
            

            return responseToOS;
        }

        /// <summary>
        /// Example: statusCode 1 gives Approved, while 0, 2 or null all give TerminalOffline. No
        /// other status is ever returned.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(long? statusCode)
        {
            return statusCode == 1 ? AuthorizationStatus.Approved : AuthorizationStatus.TerminalOffline;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, for example "sale", returns
        /// default(TransactionType), the enum's zero value. Callers have already rejected null.
        /// </summary>
        private static TransactionType GetTransType(string transType)
        {
            switch (transType)
            {
                case "Sale":
                    return TransactionType.Purchase;
                case "Refund":
                    return TransactionType.Refund;
                case "Void":
                    return TransactionType.Void;

                default:
                    return default(TransactionType);
            }
        }
        /// <summary>
        /// pinMode must not be null because Equals is called on it, so callers pass an empty string
        /// instead, which yields Unknown. string.Equals compares ordinally and is case-sensitive.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(string pinMode)
        {

            if (pinMode.Equals("Offline"))
                return EFTVerificationMethod.OfflinePIN;

            if (pinMode.Equals("Online"))
                return EFTVerificationMethod.OnlinePIN;

            return EFTVerificationMethod.Unknown;

        }

        /// <summary>
        /// Keeps the first three characters and upper-cases them before parsing; input shorter than
        /// three characters becomes "" and maps to Unknown. Example: "egp " becomes "EGP", which
        /// parses only if CurrencyCode has that member. Enum.TryParse also accepts numeric text, so
        /// "999" parses to (CurrencyCode)999; the IsDefined check rejects such a value unless a
        /// member has it. A null argument would throw at Length, so callers pass an empty string
        /// instead.
        /// </summary>
        public CurrencyCode GetCurrencyCode(string codeAsString)
        {

            codeAsString = (codeAsString.Length > 2) ? codeAsString.Substring(0, 3) : "";

            if (Enum.TryParse(codeAsString.ToUpperInvariant(), out CurrencyCode code) && Enum.IsDefined(typeof(CurrencyCode), code))
            {
                return code;
            }

            return CurrencyCode.Unknown;
        }


        /// <summary>
        /// Unlisted options, including an empty string, fall through to Credit, the same result as
        /// the listed card names. Only the exact, case-sensitive installment names listed here give
        /// Installments.
        /// </summary>
        private static TenderType GetTenderType(string tenderType)
        {
            switch (tenderType)
            {
                case "Visa":
                case "Amex":
                case "MasterCard":
                case "Meeza Card":
                case "Maestro":
                case "Mobile Wallets":
                    return TenderType.Credit;
                
                case "bnpl":
                case "VALU":
                case "Blnk":
                case "MidTakseet":
                case "Premium":
                case "Sohoula":
                case "Beltone":
                case "Forsa":
                case "Deall":
                case "Sympl":
                    return TenderType.Installments;
                
                default:
                    return TenderType.Credit;
            }
        }

        /// <summary>
        /// Called only from the VALU branch. It copies each entry in enumeration order, with Value
        /// set to the entry value's ToString().
        /// </summary>
        private static List<AdditionalData> GetAdditionalData(BnplInfo? bnplInfo)
        {
            List<AdditionalData> additionalData = new List<AdditionalData>();

            foreach (var item in bnplInfo)
            {
                additionalData.Add(new AdditionalData()
                {
                    Key = item.Key,
                    Value= item.Value.ToString()
                });
            }

            return additionalData;
        }
    }
}
