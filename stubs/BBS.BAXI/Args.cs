// Replacement for the BAXI control's request and event argument classes and its event delegates
// (only the members the plugin calls).
namespace BBS.BAXI
{
    public delegate void DisplayTextEventHandler(object sender, DisplayTextEventArgs args);
    public delegate void PrintTextEventHandler(object sender, PrintTextEventArgs args);
    public delegate void LocalModeEventHandler(object sender, LocalModeEventArgs args);
    public delegate void BaxiErrorEventHandler(object sender, BaxiErrorEventArgs args);
    public delegate void JsonReceivedHandler(object sender, JsonReceivedArgs args);
    public delegate void StdRspReceivedHandler(object sender, StdRspReceivedArgs args);
    public delegate void TerminalReadyEventHandler(object sender, TerminalReadyEventArgs args);
    public delegate void LastFinancialResultEventHandler(object sender, LastFinancialResultEventArgs args);
    public delegate void TLDReceivedHandler(object sender, TLDReceivedArgs args);

    public class TransferAmountArgs
    {
        public int Type1 { get; set; }
        public int Amount1 { get; set; }
        public int Type2 { get; set; }
        public int Amount2 { get; set; }
        public int Type3 { get; set; }
        public int Amount3 { get; set; }
        public string OperID { get; set; }
        public string HostData { get; set; }
        public string ArticleDetails { get; set; }
        public string PaymentConditionCode { get; set; }
        public string AuthCode { get; set; }
        public string OptionalData { get; set; }
    }

    public class AdministrationArgs
    {
        public int AdmCode { get; set; }
        public string OperID { get; set; }
    }

    public class SendJsonArgs
    {
        public string JsonData { get; set; }
    }

    public class SendTldArgs
    {
        public SendTldArgs(string tldType, byte[] tldField)
        {
            TldType = tldType;
            TldField = tldField;
        }

        public string TldType { get; set; }
        public byte[] TldField { get; set; }
    }

    public class DisplayTextEventArgs
    {
        public string DisplayText { get; set; }
    }

    public class PrintTextEventArgs
    {
        public string PrintText { get; set; }
    }

    public class BaxiErrorEventArgs
    {
        public int ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }

    public class JsonReceivedArgs
    {
        public string JsonString { get; set; }
    }

    public class StdRspReceivedArgs
    {
        public string Response { get; set; }
    }

    public class TerminalReadyEventArgs
    {
    }

    public class TLDReceivedArgs
    {
        public string TldType { get; set; }
        public byte[] TldData { get; set; }
    }

    /// <summary>The result fields that a local-mode result and a last-financial result share.</summary>
    public abstract class ResultEventArgs
    {
        public int Result { get; set; }
        public int AccumulatorUpdate { get; set; }
        public int IssuerId { get; set; }
        public string TruncatedPan { get; set; }
        public string Timestamp { get; set; }
        public int VerificationMethod { get; set; }
        public int TotalAmount { get; set; }
        public int TipAmount { get; set; }
        public int SurchargeAmount { get; set; }
        public int SessionNumber { get; set; }
        public string StanAuth { get; set; }
        public string SequenceNumber { get; set; }
        public int RejectionSource { get; set; }
        public string RejectionReason { get; set; }
        public string TerminalID { get; set; }
        public string AcquirerMerchantID { get; set; }
        public string CardIssuerName { get; set; }
        public string ResponseCode { get; set; }
        public string TCC { get; set; }
        public string AID { get; set; }
        public string TVR { get; set; }
        public string TSI { get; set; }
        public string ATC { get; set; }
        public string AED { get; set; }
        public string IAC { get; set; }
        public string OrganisationNumber { get; set; }
        public string BankAgent { get; set; }
        public string EncryptedPAN { get; set; }
        public string AccountType { get; set; }
        public string OptionalData { get; set; }
        public string XZCounter { get; set; }
        public int TransactionType { get; set; }
    }

    public class LocalModeEventArgs : ResultEventArgs
    {
        public string LocalModeResultData { get; set; }
        public string PAR { get; set; }
    }

    public class LastFinancialResultEventArgs : ResultEventArgs
    {
        public string ResultData { get; set; }
    }
}
