/*
 * Holds one parsed terminal reply as a flat set of string fields plus a structured receipt, and
 * renders it as a single text line for logging. All values stay as the raw strings that were
 * assigned; no parsing or validation happens here. ToString passes Token and CardData through
 * MaskValue, so a logged line shows at most their last four characters.
 */
using System;
using MelveDex.Domain.EFT;
namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class MultiPayResponse
    {
        internal MultiPayResponse()
        {
            new MultiPayReceipt();
        }

        public string TerminalID
        {
            get;
            set;
        }

        /// <summary>
        /// ResponseHandler divides this value by 100 when computing a purchase tip, treating it as
        /// hundredths, while ReceiptObject.Amount is parsed as it stands.
        /// </summary>
        public string Amount
        {
            get;
            set;
        }

        /// <summary>
        /// ResponseHandler compares this exactly. "OK" means success and approved, "KO" means
        /// success but declined, and any other value means an error.
        /// </summary>
        public string Result
        {
            get;
            set;
        }

        public string DescriptiveInformation
        {
            get;
            set;
        }

        public string AcquirerCode
        {
            get;
            set;
        }

        public string Receipt
        {
            get;
            set;
        }

        public string BlankField
        {
            get;
            set;
        }

        /// <summary>
        /// ResponseHandler combines Token and CardData into the reported card number, and ToString
        /// masks both.
        /// </summary>
        public string Token
        {
            get;
            set;
        }

        public string CardData
        {
            get;
            set;
        }

        public string TransactionType
        {
            get;
            set;
        }

        public string AuthorizationCode
        {
            get;
            set;
        }

        public string HostDateTime
        {
            get;
            set;
        }

        public string AcquirerID
        {
            get;
            set;
        }

        /// <summary>
        /// ResponseHandler uses this as the EFT transaction id for purchases only.
        /// </summary>
        public string STAN
        {
            get;
            set;
        }

        public string HostProgressiveNumber
        {
            get;
            set;
        }

        public string ActionCode
        {
            get;
            set;
        }

        public string ConversionRate
        {
            get;
            set;
        }

        public string TransactionCurrencyCode
        {
            get;
            set;
        }

        public string TransactionAmount
        {
            get;
            set;
        }

        public string DecimalDigits
        {
            get;
            set;
        }

        public string ReferralMerchantNumber
        {
            get;
            set;
        }

        public string ReferralTelephoneNumber
        {
            get;
            set;
        }

        public string DCCCommissionPercentage
        {
            get;
            set;
        }

        public string BankActivationCount
        {
            get;
            set;
        }

        public string ABI
        {
            get;
            set;
        }

        public string SUM
        {
            get;
            set;
        }

        public string EmptyField
        {
            get;
            set;
        }

        public string TransactionDescription
        {
            get;
            set;
        }

        public string ResultDescription
        {
            get;
            set;
        }

        /// <summary>
        /// The structured receipt, read for amount, card type, operation type and STANTwo. Receipt,
        /// by contrast, holds the raw receipt text that is split into printed lines.
        /// </summary>
        public MultiPayReceipt ReceiptObject
        {
            get;
            set;
        }

        /// <summary>
        /// Builds one line in a fixed field order with "; " separators. Null fields appear as empty
        /// text, because string concatenation treats null as empty. ReceiptObject is rendered
        /// through its own ToString via String.Format. Token and CardData are the only masked
        /// fields.
        /// </summary>
        public override String ToString()
        {
            return "MultiPayResponse: [" + "EmptyField=" + this.EmptyField + "; "
                       + "[TerminalID=" + this.TerminalID + "; "
                       + "Amount=" + this.Amount + "; "
                       + "Result=" + this.Result + "; "
                       + "DescriptiveInformation=" + this.DescriptiveInformation + "; "
                       + "AcquirerCode=" + this.AcquirerCode + "; "
                       + "Receipt=" + this.Receipt + "; "
                       + "BlankField=" + this.BlankField + "; "
                       + "Token=" + MaskValue(this.Token) + "; "
                       + "CardData=" + MaskValue(this.CardData) + "; "
                       + "TransactionType=" + this.TransactionType + "; "
                       + "AuthorizationCode=" + this.AuthorizationCode + "; "
                       + "HostDateTime=" + this.HostDateTime + "; "
                       + "AcquirerID=" + this.AcquirerID + "; "
                       + "HostProgressiveNumber=" + this.HostProgressiveNumber + "; "
                       + "ActionCode=" + this.ActionCode + "; "
                       + "ConversionRate=" + this.ConversionRate + "; "
                       + "TransactionCurrencyCode=" + this.TransactionCurrencyCode + "; "
                       + "TransactionAmount=" + this.TransactionAmount + "; "
                       + "DecimalDigits=" + this.DecimalDigits + "; "
                       + "ReferralMerchantNumber=" + this.ReferralMerchantNumber + "; "
                       + "ReferralTelephoneNumber=" + this.ReferralTelephoneNumber + "; "
                       + "DCCCommissionPercentage=" + this.DCCCommissionPercentage + "; "
                       + String.Format("ReceiptObject={0}]", this.ReceiptObject)
                       + "BankActivationCount=" + this.BankActivationCount + "; "
                       + "TransactionDescription=" + this.TransactionDescription + "; "
                       + "[ResultDescription=" + this.ResultDescription + "; "
                       + "ABI=" + this.ABI + "; "
                       + "SUM=" + this.SUM + "]";
        }

        /// <summary>
        /// Keeps the last four characters and replaces the rest with asterisks. For example,
        /// "123456789" becomes "*****6789", and a value of four or fewer characters, such as "123",
        /// becomes "***". Null or empty input is returned unchanged.
        /// </summary>
        private static string MaskValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            if (value.Length <= 4)
                return new string('*', value.Length);
            return new string('*', value.Length - 4) + value.Substring(value.Length - 4);
        }
    }
}
