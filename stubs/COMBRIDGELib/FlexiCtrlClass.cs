// Replacement for the ComBridge COM class (COMBRIDGELib.FlexiCtrlClass): answers as a plain terminal would.
namespace COMBRIDGELib
{
    public class FlexiCtrlClass : FlexiCtrl
    {
        public event HashValueEventHandler hashValue;
        public event ClockSyncDoneEventHandler ClockSyncDone;
        public event VoidEventHandler VerifySignatureRequest;
        public event IntEventHandler SystemOpenDone;
        public event IntEventHandler SystemCloseDone;
        public event TransactionAmountInfoEventHandler TransactionAmountInfo;
        public event StateChangeEventHandler StateChange;
        public event IntEventHandler ReconciliationReportDone;
        public event IntEventHandler LocalVerificationDone;
        public event IntEventHandler LocalPinDone;
        public event CheckReversalEventHandler CheckReversal;
        public event CardDataEventHandler CardData;
        public event AuthorizationDoneEventHandler AuthorizationDone;
        public event MakeChoiceEventHandler MakeChoice;
        public event PreviousTransactionStatusDoneEventHandler PreviousTransactionStatusDone;
        public event ErrorOccuredEventHandler ErrorOccured;
        public event VoidEventHandler ReadyForCommit;
        public event JournalDataEventHandler JournalData;
        public event PrintDataEventHandler PrintData;
        public event CheckStopListRequestEventHandler CheckStopListRequest;
        public event VoidEventHandler CheckCardInsertedCorrectly;
        public event IntEventHandler TransactionDone;
        public event TransactionDataEventHandler TransactionData;
        public event TerminalDisplayContentEventHandler TerminalDisplayContent;
        public event IntEventHandler OpenTerminalDone;
        public event IntEventHandler FlushDone;
        public event IntEventHandler CloseTerminalDone;

        public int Init() => 0;
        public int OpenTerminal() => 0;
        public int CloseTerminal() => 0;
        public int Flush() => 0;
        public int GetVersion(ref string version) => 0;
        public int GetDiagnostics(ref string diagnostics) => 0;
        public int Purchase(int purchaseType, int cashback) => 0;
        public int SetAmount(int amount, string currency, string transactionId) => 0;
        public int SetPartOfAmount(int amount, string currency, string transactionId, int amountType) => 0;
        public int CardInsertedCorrectly(int value) => 0;
        public int GetCardName(ref string cardName) => 0;
        public int GetCardPan(ref string pan) => 0;
        public int GetICCCardData(ref string aid, ref string applicationLabel) => 0;
        public int Cancellation(int amount, string currency, int refStan, string refTransactionId) => 0;
        public int Refund(int refundType) => 0;
        public int Commit() => 0;
        public int GetLastResult(ref string cardData, ref int amount) => 0;
        public int PrintReceiptCopy() => 0;
        public int WriteText(string text) => 0;
        public int ClearAll() => 0;
        public int CheckStopList(int checkType, string authorizationNumber) => 0;
        public int VerifySignature(int verified) => 0;
        public int ClockSync() => 0;
    }
}
