/*
 * Converts raw terminal reply strings into domain responses. Each Process method hands the string
 * to the mapper service, logs the mapped object, then copies and translates fields onto a new
 * TransactionResponse or ReportResponse. Small private translators turn result strings, acquirer
 * codes, entry-method codes and operation names into domain enums. Two CreateReceipt overloads
 * split receipt text into lines. Transaction receipts are built last because the mandatory-print
 * checks read the response being filled. The class keeps no state between calls beyond its two
 * injected services.
 */
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class ResponseHandler : IResponseHandler
    {
        private readonly IMultiPayMapperService _multiPayMapperService;
        private readonly IPluginLogger _pluginLogger;

        public ResponseHandler(IMultiPayMapperService multiPayMapperService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _multiPayMapperService = multiPayMapperService;
        }

        public TransactionResponse ProcessPurchaseResponse(string cMsg, PurchaseRequest purchaseRequest)
        {
            var transactionResponse = new TransactionResponse(purchaseRequest);
            var response = _multiPayMapperService.PurchaseMultiPayResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            // When the receipt amount is null or empty, total and tip keep whatever values the
            // TransactionResponse was constructed with.
            if (!string.IsNullOrEmpty(response.ReceiptObject.Amount))
            {
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimalInvariantCulture(response.ReceiptObject.Amount);
                // Division binds before subtraction, so the tip is the receipt total minus the
                // reply Amount in hundredths. For example, a receipt amount of "12.50" and an
                // Amount of "1000" give 12.50 - 10.00 = 2.50.
                transactionResponse.AmountBreakdown.TipAmount = AmountService.ParseStringToDecimalInvariantCulture(response.ReceiptObject.Amount) - AmountService.ParseStringToDecimalInvariantCulture(response.Amount) / 100;
            }
            transactionResponse.ResultCode = GetResultCode(response.Result);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.Result);
            transactionResponse.EftMessage = response.DescriptiveInformation;
            transactionResponse.CardDetails.CardNumber = GetCardNumber(response.CardData, response.Token);
            transactionResponse.CardDetails.CardIssuer = response.ReceiptObject.CardType;
            // Purchases take the EFT id from the top-level STAN, while refund, void and
            // last-status read ReceiptObject.STANTwo.
            transactionResponse.Ids.EFTTransactionId = response.STAN;
            transactionResponse.TenderType = GetTenderType(response.AcquirerCode);
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TransactionType);
            // Receipts are created after the result, authorization and card fields are set, so the
            // mandatory-print checks see the filled-in response. Both receipts use the same raw
            // text and differ only in type and flag.
            transactionResponse.CustomerReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
            transactionResponse.MerchantReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
            return transactionResponse;
        }

        public TransactionResponse ProcessRefundResponse(string cMsg, RefundRequest refundRequest)
        {
            var transactionResponse = new TransactionResponse(refundRequest);
            var response = _multiPayMapperService.RefundMultiPayResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            // Refund sets only the total here; the tip keeps its constructed value.
            if (!string.IsNullOrEmpty(response.ReceiptObject.Amount))
            {
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimalInvariantCulture(response.ReceiptObject.Amount);
            }
            transactionResponse.ResultCode = GetResultCode(response.Result);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.Result);
            transactionResponse.EftMessage = response.DescriptiveInformation;
            transactionResponse.CardDetails.CardNumber = GetCardNumber(response.CardData, response.Token);
            transactionResponse.CardDetails.CardIssuer = response.ReceiptObject.CardType;
            transactionResponse.Ids.EFTTransactionId = response.ReceiptObject.STANTwo;
            transactionResponse.TenderType = GetTenderType(response.AcquirerCode);
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TransactionType);
            transactionResponse.CustomerReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
            transactionResponse.MerchantReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
            return transactionResponse;
        }

        /// <summary>
        /// Void sets no card number and no tender type, unlike purchase and refund.
        /// </summary>
        public TransactionResponse ProcessVoidResponse(string cMsg, VoidRequest voidRequest)
        {
            var transactionResponse = new TransactionResponse(voidRequest);
            var response = _multiPayMapperService.VoidMultiPayResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            if (!string.IsNullOrEmpty(response.ReceiptObject.Amount))
            {
                transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimalInvariantCulture(response.ReceiptObject.Amount);
            }
            transactionResponse.ResultCode = GetResultCode(response.Result);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.Result);
            transactionResponse.EftMessage = response.DescriptiveInformation;
            transactionResponse.CardDetails.CardIssuer = response.ReceiptObject.CardType;
            transactionResponse.Ids.EFTTransactionId = response.ReceiptObject.STANTwo;
            transactionResponse.VerificationMethod = GetVerificationMethod(response.TransactionType);
            transactionResponse.CustomerReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
            transactionResponse.MerchantReceipt = CreateReceipt(
                response.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
            return transactionResponse;
        }

        public TransactionResponse ProcessGetLastTransResponse(string cMsgGetLastTrans)
        {
            // Starts from an empty TransactionResponse because this query has no originating
            // request.
            var transactionResponse = new TransactionResponse();

            var response = _multiPayMapperService.GetLastTransMultiPayResponse(cMsgGetLastTrans);
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            // ReceiptObject.Amount must hold a parseable number here, since it is parsed with no
            // emptiness check.
            transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseStringToDecimalInvariantCulture(response.ReceiptObject.Amount);
            transactionResponse.ResultCode = GetResultCode(response.Result);
            transactionResponse.AuthorizationStatus = GetAuthStatus(response.Result);
            // OperationType must be non-null, because GetTransactionType upper-cases it.
            transactionResponse.TransactionType = GetTransactionType(response.ReceiptObject.OperationType);
            transactionResponse.Ids.EFTTransactionId = response.ReceiptObject.STANTwo;
            // The message comes from ResultDescription here, whereas the other transaction methods
            // use DescriptiveInformation.
            transactionResponse.EftMessage = response.ResultDescription;
             
            return transactionResponse;
        }

        public TransactionResponse ProcessRePrintResponse(string cMsgRePrint)
        {
            var transactionResponse = new TransactionResponse();

            var response = _multiPayMapperService.RePrintMultiPayResponse(cMsgRePrint);
            _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
            // Only the two receipts are filled in, so the mandatory flags are computed on an
            // otherwise empty response.
            transactionResponse.CustomerReceipt = CreateReceipt(response.Receipt, ReceiptType.Customer,
                ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
            transactionResponse.MerchantReceipt = CreateReceipt(response.Receipt, ReceiptType.Merchant,
                ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));
            return transactionResponse;
        }


        public ReportResponse ProcessXReportAsyncResponse(string cMsg)
        {
            ReportResponse response = new ReportResponse();
            // The raw reply is logged before mapping, so it is recorded even if the mapper throws.
            // The transaction methods log only the mapped object, whose ToString masks card data.
            _pluginLogger.Log(LoggingLevel.INFO, "MultiPayRawResponse: " + cMsg);
            var xReportMultiPayResponse = _multiPayMapperService.XReportMultiPayResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, xReportMultiPayResponse.ToString());
            // Report lines are aligned to a width of 60 through ReceiptService.AlignLine.
            response.Receipt = CreateReceipt(xReportMultiPayResponse.Receipt, 60, ReceiptType.XReport);
            return response;
        }

        public ReportResponse ProcessZReportAsyncResponse(string cMsg)
        {
            ReportResponse response = new ReportResponse();
            _pluginLogger.Log(LoggingLevel.INFO, "MultiPayRawResponse: " + cMsg);
            var zReportMultiPayResponse = _multiPayMapperService.ZReportMultiPayResponse(cMsg);
            _pluginLogger.Log(LoggingLevel.INFO, zReportMultiPayResponse.ToString());
            response.Receipt = CreateReceipt(zReportMultiPayResponse.Receipt, 60, ReceiptType.ZReport);
            return response;
        }

        /// <summary>
        /// "OK" and "KO" both count as Success, and GetAuthStatus then separates them. So "KO"
        /// gives Success with Declined, and any other value, null included, gives Error with
        /// Declined.
        /// </summary>
        private ResultCode GetResultCode(string authCode)
        {
            if (authCode == ("OK") || authCode == ("KO"))
            {
                return ResultCode.Success;
            }
            return ResultCode.Error;
        }

        private AuthorizationStatus GetAuthStatus(string result)
        {
            if (result == "OK")
            {
                return AuthorizationStatus.Approved;
            }
            return AuthorizationStatus.Declined;
        }

        /// <summary>
        /// Comparison is made on the upper-cased text, so "refund" and "Refund" both map to Refund,
        /// and unmatched names give Unknown. A null argument throws at ToUpper.
        /// </summary>
        private TransactionType GetTransactionType(string transactionType)
        {
            transactionType = transactionType.ToUpper();
            if (transactionType == "PURCHASE")
            {
                return TransactionType.Purchase;
            }
            if (transactionType == "REFUND")
            {
                return TransactionType.Refund;
            }
            if (transactionType == "VOID")
            {
                return TransactionType.Void;
            }
            return TransactionType.Unknown;
        }

        /// <summary>
        /// Null or empty gives Unknown, exactly "00" gives Credit, and every other non-empty code,
        /// such as "01", gives Debit.
        /// </summary>
        private TenderType GetTenderType(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return TenderType.Unknown;
            }
            if (string.Equals(code, "00"))
            {
                return TenderType.Credit;
            }
            return TenderType.Debit;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "icc" or "ICC " with a trailing space falls to
        /// Unknown, as does null.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(string method)
        {
            switch (method)
            {
                case "ICC":
                    return EFTVerificationMethod.OfflinePIN;
                case "MAG":
                    return EFTVerificationMethod.OnlinePIN;
                case "MAN":
                    return EFTVerificationMethod.OfflinePIN;
                case "CLI":
                    return EFTVerificationMethod.CTL;
                case "CLM":
                    return EFTVerificationMethod.OnlinePIN;
                case "CTLS ICC":
                    return EFTVerificationMethod.CTL;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Builds the reported card number: whitespace is stripped from the card data, its first
        /// six characters are dropped, and the token's first six are put in front. For example,
        /// card data "AAAAAA 1234" with token "TTTTTT999" gives "TTTTTT1234". Empty card data gives
        /// an empty string whatever the token, and an empty token returns the stripped card data
        /// whole. Card data shorter than six characters is kept whole, and a token of six or fewer
        /// characters adds no prefix.
        /// </summary>
        private string GetCardNumber(string cardData, string cardToken)
        {
            if (string.IsNullOrEmpty(cardData))
                return string.Empty;
            cardData = cardData.Replace(" ", "").Replace("\t", "").Replace("\n", "").Replace("\r", "");
            if (string.IsNullOrEmpty(cardToken))
                return cardData;
            if (cardData.Length >= 6)
                cardData = cardData.Substring(6);
            if (cardToken.Length <= 6)
                return cardData;
            return cardToken.Substring(0, 6) + cardData;
        }

        /// <summary>
        /// Used for reports. Splits on "\n" while keeping empty entries, so blank lines and a
        /// trailing newline produce empty lines. Each line is padded through AlignLine with empty
        /// left and right parts. receiptText must be non-null, since Split is called on it
        /// directly.
        /// </summary>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth, ReceiptType type)
        {
            var receipt = new Receipt(type);
            foreach (var text in receiptText.Split(new string[] { "\n" }, System.StringSplitOptions.None))
            {
                receipt.Lines.Add(new ReceiptLine()
                {
                    Line = ReceiptService.AlignLine(string.Empty, text,string.Empty,receiptLineWidth)
                });
            }
            return receipt;
        }

        /// <summary>
        /// Used for transaction receipts. Null or empty text returns a receipt carrying only its
        /// type and mandatory flag, with Lines as the constructor left it. Otherwise Lines is
        /// replaced by a new list of the text split on '\n', with no alignment, so any '\r' stays
        /// at the end of its line.
        /// </summary>
        private static Receipt CreateReceipt(string receipt, ReceiptType type, bool mandatory)
        {
            var melvedexReceipt = new Receipt(type, mandatory);
            if (string.IsNullOrEmpty(receipt))
            {
                return melvedexReceipt;
            }
            melvedexReceipt.Lines = new List<ReceiptLine>();
            foreach (var line in receipt.Split('\n'))
            {
                melvedexReceipt.Lines.Add(new ReceiptLine() { Line = line });
            }
            return melvedexReceipt;
        }
    }
}
