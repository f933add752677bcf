/*
 * Lists the three-digit field tags used in both directions. Every field after the leading
 * transaction code is a tag followed directly by its value, and fields are joined with
 * Separators.FieldSeparator. ResponseHandler takes the first three characters of each field as the
 * tag, so every tag must stay exactly three characters. RequestHandler sends TransactionAmount,
 * AuthCode, TipAmount, CashbackAmount and TransactionDataInvoice. The reply parser acts on
 * TransactionStatus, TransactionType, the amount tags, DCCCurrencyAlphaCode, ResponseText,
 * AccountNumber, CardType and AuthId, and it hands the field list to the receipt and report
 * handlers.
 */
namespace MelveDex.Plugin.GlobalPayments.Standard
{

    /// <summary>
    /// List with command tags
    /// </summary>
    internal class Tag
    {
        /// <summary>
        /// The value is the amount in whole cents with no padding, for example "1250" for 12.50.
        /// </summary>
        public const string TransactionAmount = "001";
        public const string TenderType = "002";
        /// <summary>
        /// Differs from ClerkId (118) only by letter case.
        /// </summary>
        public const string ClerkID = "003";
        public const string Invoice = "004";
        /// <summary>
        /// Requests use this tag to carry the original EFTTransactionId in voids and completions.
        /// </summary>
        public const string AuthCode = "005";
        public const string CustomerReference = "010";
        public const string Reference = "011";
        public const string PAN = "012";
        public const string TransTypeClass = "013";

        public const string ReprintType = "050";
        public const string ParameterType = "051";

        //response tag

        public const string TransactionType = "100";
        /// <summary>
        /// Its value is a two-digit TransactionStatus code.
        /// </summary>
        public const string TransactionStatus = "101";
        public const string Date = "102";
        public const string Time = "103";

        public const string Amount = "104";
        /// <summary>
        /// Tip, cashback and surcharge arrive in cents and are divided by 100 when read; requests
        /// send tip and cashback under these same tags.
        /// </summary>
        public const string TipAmount = "105";
        public const string CashbackAmount = "106";
        public const string SurchargeAmount = "107";
        public const string TaxAmount = "108";
        public const string TotalAmount = "109";
        /// <summary>
        /// Sent on requests only when UseUniquePOSId is on, carrying the POS TransactionId.
        /// </summary>
        public const string TransactionDataInvoice = "110";
        public const string PurchaseOrderId = "111";
        public const string ReferenceId = "112";
        public const string TransactionSequenceId = "113";
        public const string TableId = "114";
        public const string TicketId = "115";
        public const string ShipToPostal = "117";
        public const string ClerkId = "118";
        public const string ClerkName = "119";

        public const string DCCOptInFlag = "121";
        public const string DCCConversionRate = "122";
        /// <summary>
        /// The only DCC tag the parser reads; its value sets the response currency, which the
        /// receipts then use.
        /// </summary>
        public const string DCCCurrencyAlphaCode = "123";
        public const string DCCAmount = "124";
        public const string DCCTipAmount = "125";
        public const string DCCTotalAmount = "126";
        public const string OriginalAmount = "127";
        public const string OriginalTipAmount = "128";
        public const string OriginalCashbackAmount = "129";
        public const string OriginalSurchargeAmount = "130";
        public const string OriginalTaxAmount = "131";
        public const string OriginalTotalAmount = "132";
        public const string OriginalTransactionType = "134";
        public const string NumberOfCustomers = "135";
        public const string AuthorizedUserType = "136";
        public const string AuthorizedUserID = "137";

        /// <summary>
        /// The value is a two-digit TransactionCardType code, mapped to both a tender type and an
        /// issuer name.
        /// </summary>
        public const string CardType = "300";
        public const string CardDescription = "301";
        /// <summary>
        /// Copied to CardNumber as received.
        /// </summary>
        public const string AccountNumber = "302";
        public const string Language = "303";
        public const string Name = "304";
        public const string AccountType = "305";

        public const string CardEntryMode = "306";
        public const string CustomerNumber = "307";

        public const string EMVAID = "308";
        public const string EMVTVR = "309";
        public const string EMVTSI = "310";

        public const string EMVAppLabel = "311";
        public const string CVMResult = "312";

        public const string CardNotPresent = "313";
        public const string AmountDuePaymentType = "314";
        public const string CustomerId = "315";
        public const string EMVTC = "316";
        public const string CurrencyCode = "317";
        public const string EMVTTQ = "318";
        public const string EMVAAC = "319";

        /// <summary>
        /// Read into Ids.EFTTransactionId.
        /// </summary>
        public const string AuthId = "400";

        public const string ResponseCode = "401";
        /// <summary>
        /// Read into EftMessage.
        /// </summary>
        public const string ResponseText = "402";

        public const string ResponseISOCode = "403";

        public const string RetrievalReferenceId = "404";
        public const string AmountDue = "405";
        public const string TraceId = "406";
        public const string AVSResult = "407";
        public const string CVVResult = "408";
        public const string CashOutAmount = "411";
        public const string TransactionReferenceId = "412";

        /// <summary>
        /// Batch totals are not read field by field by the parser; they reach the receipt and
        /// report handlers only as part of the field list.
        /// </summary>
        public const string BatchNumber = "500";
        public const string BatchTotalBalanceFlag = "501";
        public const string BatchTotalAmount = "502";
        public const string BatchTotalCount = "503";
        public const string BatchSaleAmount = "504";
        public const string BatchSaleCount = "505";
        public const string BatchRefundAmount = "506";
        public const string BatchRefundCount = "507";
        public const string BatchVoidAmount = "508";
        public const string BatchVoidCount = "509";
        public const string BatchTipAmount = "510";
        public const string BatchVoidTipAmount = "511";
        public const string BatchCashbackAmount = "512";
        public const string BatchVoidCashbackAmount = "513";
        public const string BatchSurchargeAmount = "514";
        public const string BatchVoidSurchargeAmount = "515";
        public const string BatchTaxAmount = "516";
        public const string BatchVoidTaxAmount = "517";
        public const string BatchSaleNetworkFeeAmount = "530";
        public const string BatchVoidNetworkFeeAmount = "531";
        public const string BatchNetTipAmount = "538";
        public const string BatchNetCashbackAmount = "539";
        public const string BatchReturnTipAmount = "540";
        public const string BatchHostName = "550";

        public const string DemoIndicator = "600";
        public const string TerminalId = "601";
        public const string MerchantId = "602";
        public const string MerchantCurrency = "603";
        /// <summary>
        /// Receipt header, footer and endorsement lines likewise reach receipt building only
        /// through the raw field list.
        /// </summary>
        public const string ReceiptHeader1 = "700";
        public const string ReceiptHeader2 = "701";
        public const string ReceiptHeader3 = "702";
        public const string ReceiptHeader4 = "703";
        public const string ReceiptHeader5 = "704";
        public const string ReceiptHeader6 = "705";
        public const string ReceiptHeader7 = "706";
        public const string ReceiptFooter1 = "707";
        public const string ReceiptFooter2 = "708";
        public const string ReceiptFooter3 = "709";
        public const string ReceiptFooter4 = "710";
        public const string ReceiptFooter5 = "711";
        public const string ReceiptFooter6 = "712";
        public const string ReceiptFooter7 = "713";
        public const string EndorsementLine1 = "714";
        public const string EndorsementLine2 = "715";
        public const string EndorsementLine3 = "716";
        public const string EndorsementLine4 = "717";
        public const string EndorsementLine5 = "718";
        public const string EndorsementLine6 = "719";
        public const string CustomerEndorsementLine1 = "720";
        public const string CustomerEndorsementLine2 = "721";
        public const string CustomerEndorsementLine3 = "722";
        public const string CustomerEndorsementLine4 = "723";
        public const string CustomerEndorsementLine5 = "724";
        public const string CustomerEndorsementLine6 = "725";
        public const string BlankTipLineIndicator = "726";

        /// <summary>
        /// A report field starting with this tag holds a whole transaction record, which is split
        /// further on Separators.RecordSeparator.
        /// </summary>
        public const string TransactionRecord = "900";
    }
}
