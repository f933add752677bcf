/*
 * Plain data holders for a terminal response and its printed receipt, with no logic of their own.
 * SytaRenResponse keeps every response field as a string and may carry a Receipt in ReceiptObject.
 * Receipt keeps the receipt's fields, also as strings, grouped under the section markers written
 * above each group. Both classes use default access, so only code in this assembly can use them.
 */
namespace MelveDex.Plugin.SytaRen.Standard
{
    /// <summary>
    /// All values stay text: amounts, dates and codes are neither parsed nor checked, and every
    /// property is null until set.
    /// </summary>
    class SytaRenResponse
    {
        public string TerminalID { get; set; }
        public string Amount { get; set; }
        public string Result { get; set; }
        public string DescriptiveInformation { get; set; }
        public string AcquirerCode { get; set; }
        public string Receipt { get; set; }
        public string BlankField { get; set; }
        public string Token { get; set; }
        public string CardData { get; set; }
        public string TransactionType { get; set; }
        public string AuthorizationCode { get; set; }
        public string HostDateTime { get; set; }
        public string AcquirerID { get; set; }
        public string Stan { get; set; }
        public string HostProgressiveNumber { get; set; }
        public string ActionCode { get; set; }
        public string ConversionRate { get; set; }
        public string TransactionCurrencyCode { get; set; }
        public string Transaction { get; set; }
        /// <summary>
        /// Amount, AmountRightAligned and DecimalDigits are independent properties; nothing here
        /// keeps them consistent with each other.
        /// </summary>
        public string AmountRightAligned { get; set; }
        public string DecimalDigits { get; set; }
        public string ReferralMerchantNumber { get; set; }
        public string ReferralTelephoneNumber { get; set; }
        public string DCCCommissionPercentage { get; set; }
        /// <summary>
        /// Null after construction; a response can exist without any receipt attached.
        /// </summary>
        public Receipt ReceiptObject { get; set; }

        public SytaRenResponse()
        {
        }
    }

    /// <summary>
    /// Each property holds one printed item as text; nothing checks formats or lengths, and all
    /// start as null.
    /// </summary>
    class Receipt
    {
        // INTESTAZIONE
        public string ReceiptHeader { get; set; }
        public string ReceiptAddressLine1 { get; set; }
        public string ReceiptAddressLine2 { get; set; }
        // RIGA 1
        public string OperationType { get; set; }
        public string SignatureVerificationIndicator { get; set; }
        public string CardType { get; set; }
        public string MerchantNumber { get; set; }
        // RIGA 2
        public string AIIC { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string TML { get; set; }
        public string STAN { get; set; }
        // RIGA 3
        public string MOD { get; set; }
        public string BC { get; set; }
        public string AUT { get; set; }
        public string OPER { get; set; }
        // RIGA 4
        public string AuthResponseCode { get; set; }
        public string ActionCode { get; set; }
        // RIGA 5
        public string PAN { get; set; }
        public string PANSequenceNumber { get; set; }
        // RIGA 6
        public string ApplicationID { get; set; }
        public string ApplicationPreferredName { get; set; }
        // RIGA 7
        public string ATC { get; set; }
        public string TCC { get; set; }
        public string TT { get; set; }
        public string TrCC { get; set; }
        // RIGA 8
        public string UN { get; set; }
        // RIGA 9
        public string TVR { get; set; }
        public string TC { get; set; }
        public string IAD { get; set; }
        public string AAC { get; set; }
        // PIE' PAGINA
        public string ReceiptFooter { get; set; }
        // MESSAGGI SPECIALI
        public string CourtesyMessage { get; set; }
        public string ResultText { get; set; }
        public string VerificationMethod { get; set; }
        // IMPORTO
        public string Currency { get; set; }
        public string Amount { get; set; }
        // CA$H/DCC
        public string LocalAmountAndCurrency { get; set; }
        public string ExchangeRate { get; set; }
        public string MarkUpOnExchangeRate { get; set; }
        public string TransactionCurrencyAndAmount { get; set; }
        // CONDIZIONI DI ACQUISTO
        public string TermsAndConditions { get; set; }

        /// <summary>
        /// Sets nothing, so any field a caller does not fill stays null rather than empty.
        /// </summary>
        public Receipt()
        {
        }
    }
}
