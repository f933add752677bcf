/*
 * Carries card application data as settable properties, each string value paired with an int print
 * requirement; the class holds data only and adds no logic to its base class.
 */
using ZalnoNex;

namespace MelveDex.Plugin.Velletix.Standard
{
    internal class CardDetails : CardDetailsBaseClass
    {
        /// <summary>
        /// Each int property ending in PrintRequirement sits directly above the string that shares
        /// its name prefix; nothing here ties the two together, so callers must set both.
        /// </summary>
        public int ApplicationLabelPrintRequirement { get; set; }
        public string ApplicationLabel { get; set; }
        public int ApplicationIdentifierPrintRequirement { get; set; }
        public string ApplicationIdentifier { get; set; }
        public int ApplicationExpirationDatePrintRequirement { get; set; }
        public string ApplicationExpirationDate { get; set; }
        public int ApplicationEffectiveDatePrintRequirement { get; set; }
        public string ApplicationEffectiveDate { get; set; }
        public int ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement { get; set; }
        public string ApplicationPrimaryAccountNumberSequenceNumber { get; set; }
        public int CryptogramInformationDataPrintRequirement { get; set; }
        public string CryptogramInformationData { get; set; }
        public int TerminalVerificationResultPrintRequirement { get; set; }
        public string TerminalVerificationResult { get; set; }
        public int TransactionStatusInformationPrintRequirement { get; set; }
        public string TransactionStatusInformation { get; set; }
        public int CardholderVerificationMethodResultPrintRequirement { get; set; }
        public string CardholderVerificationMethodResult { get; set; }
    }
}
