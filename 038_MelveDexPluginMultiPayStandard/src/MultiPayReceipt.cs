/*
 * Holds the fields of a terminal receipt as plain text, one string property per item, and renders
 * them into a single line through ToString. No parsing, conversion or checks happen here. Any
 * assigned text is stored and printed exactly as given, including the card number in PAN and the
 * amount and currency fields. A property that is never set stays null and prints as nothing after
 * its label. Any code that logs or displays this text therefore shows every value as it was
 * assigned.
 */
namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class MultiPayReceipt
    {
        /// <summary>
        /// Every property is an auto-property with a public setter, so a caller can fill the
        /// receipt field by field in any order. There is no constructor logic and no required
        /// field.
        /// </summary>
        public string ReceiptHeader                 { get; set; }
        public string ReceiptAddressLine1           { get; set; }
        public string ReceiptAddressLine2           { get; set; }
        public string OperationType                 { get; set; }
        public string SignatureVerificationIndicator{ get; set; }
        public string CardType                      { get; set; }
        public string MerchantNumber                { get; set; }
        public string AIIC                          { get; set; }
        /// <summary>
        /// Date and Time are separate strings in whatever format they were assigned in; nothing
        /// here combines or validates them.
        /// </summary>
        public string Date                          { get; set; }
        public string Time                          { get; set; }
        public string TML                           { get; set; }
        public string STANTwo                       { get; set; }
        public string MOD                           { get; set; }
        public string BC                            { get; set; }
        public string AUT                           { get; set; }
        public string OPER                          { get; set; }
        public string AuthResponseCode              { get; set; }
        public string ActionCode                    { get; set; }
        /// <summary>
        /// Held and printed verbatim; ToString writes the full value as it is stored.
        /// </summary>
        public string PAN                           { get; set; }
        public string PANSequenceNumber             { get; set; }
        public string ApplicationID                 { get; set; }
        public string ApplicationPreferredName      { get; set; }
        public string ATC                           { get; set; }
        public string TCC                           { get; set; }
        public string TT                            { get; set; }
        public string TrCC                          { get; set; }
        public string UN                            { get; set; }
        public string TVR                           { get; set; }
        public string TC                            { get; set; }
        public string IAD                           { get; set; }
        public string AAC                           { get; set; }
        public string ReceiptFooter                 { get; set; }
        public string CourtesyMessage               { get; set; }
        public string ResultText                    { get; set; }
        public string VerificationMethod            { get; set; }                       
        public string Currency                      { get; set; }
        /// <summary>
        /// Text, unlike the integer Amount on MultiPayRequest, so no unit or minor-unit conversion
        /// applies here.
        /// </summary>
        public string Amount                        { get; set; }
        public string LocalAmountAndCurrency        { get; set; }
        public string ExchangeRate                  { get; set; }
        public string MarkUpOnExchangeRate          { get; set; }
        public string TransactionCurrencyAndAmount  { get; set; }
        public string TermsAndConditions            { get; set; }
        public string ARQC                          { get; set; }
        public string OnlineOfflineIndicator        { get; set; }

        /// <summary>
        /// Builds "MultiPayReceipt: [" followed by Name=value pairs in declaration order, each
        /// value followed by "; ". A null property adds nothing after its equals sign. With only
        /// ReceiptHeader set to "ABC", the text begins "MultiPayReceipt: [ReceiptHeader=ABC;
        /// ReceiptAddressLine1=; ReceiptAddressLine2=; " and continues the same way. A new property
        /// appears in the output only once it is also added to this chain.
        /// </summary>
        public override string ToString()
        {
            return  "MultiPayReceipt: " + 
                    "[ReceiptHeader=" + ReceiptHeader + 
                    "; ReceiptAddressLine1=" + ReceiptAddressLine1 + 
                    "; ReceiptAddressLine2=" + ReceiptAddressLine2 + 
                    "; OperationType=" + OperationType + 
                    "; SignatureVerificationIndicator=" + SignatureVerificationIndicator + 
                    "; CardType=" + CardType + 
                    "; MerchantNumber=" + MerchantNumber + 
                    "; AIIC=" + AIIC + 
                    "; Date=" + Date + 
                    "; Time=" + Time + 
                    "; TML=" + TML + 
                    "; STANTwo=" + STANTwo + 
                    "; MOD=" + MOD + 
                    "; BC=" + BC + 
                    "; AUT=" + AUT + 
                    "; OPER=" + OPER + 
                    "; AuthResponseCode=" + AuthResponseCode + 
                    "; ActionCode=" + ActionCode + 
                    "; PAN=" + PAN + 
                    "; PANSequenceNumber=" + PANSequenceNumber + 
                    "; ApplicationID=" + ApplicationID + 
                    "; ApplicationPreferredName=" + ApplicationPreferredName + 
                    "; ATC=" + ATC + 
                    "; TCC=" + TCC + 
                    "; TT=" + TT + 
                    "; TrCC=" + TrCC + 
                    "; UN=" + UN + 
                    "; TVR=" + TVR + 
                    "; TC=" + TC + 
                    "; IAD=" + IAD + 
                    "; AAC=" + AAC + 
                    "; ReceiptFooter=" + ReceiptFooter + 
                    "; CourtesyMessage=" + CourtesyMessage + 
                    "; ResultText=" + ResultText + 
                    "; VerificationMethod=" + VerificationMethod + 
                    "; Currency=" + Currency + 
                    "; Amount=" + Amount +
                    "; LocalAmountAndCurrency=" + LocalAmountAndCurrency + 
                    "; ExchangeRate=" + ExchangeRate + 
                    "; MarkUpOnExchangeRate=" + MarkUpOnExchangeRate +
                    "; TransactionCurrencyAndAmount=" + TransactionCurrencyAndAmount + 
                    "; TermsAndConditions=" + TermsAndConditions + 
                    "; ARQC=" + ARQC + 
                    "; OnlineOfflineIndicator=" + OnlineOfflineIndicator + 
                    "; ";
        }
    }
}
