// Replacement for the terminal vendor's ComBridge COM object (COMBRIDGELib.FlexiCtrl), which exists only as a
// Windows COM server. Holds the members the Nets plugin calls and the events it listens to.
using System;

namespace COMBRIDGELib
{
    public enum ComBridgeActionResult
    {
        ACTION_SUCCESS = 0,
        ACTION_FAILED = 1
    }

    public enum FlexiPurchaseVar
    {
        FLEXI_PURCHASE_ONLINE = 0,
        FLEXI_PURCHASE_OFFLINE = 1,
        FLEXI_NEEDED = 2
    }

    public enum FlexiAmountType
    {
        AMT_ADD_ALLOW_CONTACTLESS = 0,
        AMT_ADD_CASHBACK_AMOUNT = 1,
        AMT_ADD_TAX = 2,
        AMT_ADD_TIP_AMOUNT = 3,
        AMT_ADD_SURCHARGE = 4
    }

    public enum FlexiCheckStop
    {
        FLEXI_CHECK_APPROVAL = 0
    }

    public delegate void IntEventHandler(int value);
    public delegate void VoidEventHandler();
    public delegate void HashValueEventHandler(int schemeID, int saltVersion, int algorithmID, object hash);
    public delegate void ClockSyncDoneEventHandler(int success, string newDate);
    public delegate void TransactionAmountInfoEventHandler(string transactionID, int amountType, int amount, string currency);
    public delegate void StateChangeEventHandler(string text, int errorCode);
    public delegate void CheckReversalEventHandler(int amount, string currency, string cardName, string pan, int refStan, string refTransactionID);
    public delegate void CardDataEventHandler(int cardType, string option1, string option2, string option3);
    public delegate void AuthorizationDoneEventHandler(object tokenData, int tokenLength);
    public delegate void MakeChoiceEventHandler(string header, int selectType, object choices, int choiceCount);
    public delegate void PreviousTransactionStatusDoneEventHandler(int result, string psamID, int stan, int amount, string currency, string localTransactionTime);
    public delegate void ErrorOccuredEventHandler(int errorCode, string errorText);
    public delegate void JournalDataEventHandler(string batchNumber, string reconciliationDate, int reconciliationIndicator, int amount, string currency, int cardReconciliationCounterID, string cardReconciliationCounterName, int hasFinancielImpact, int stan, string psamID, string pan, string responseCode, string transactionID, int transactionType);
    public delegate void PrintDataEventHandler(string receipt, int type, int status);
    public delegate void CheckStopListRequestEventHandler(string pan, int voiceApprovalRequested);
    public delegate void TransactionDataEventHandler(string transactionID, int stan, string securityDeviceID, string pan, string cardName, string transactionDate, string batchNumber);
    public delegate void TerminalDisplayContentEventHandler(int x, int y, string displayContent);

    /// <summary>The COM interface of the terminal control: calls return 0 (ACTION_SUCCESS) when accepted, results come as events.</summary>
    public interface FlexiCtrl
    {
        event HashValueEventHandler hashValue;
        event ClockSyncDoneEventHandler ClockSyncDone;
        event VoidEventHandler VerifySignatureRequest;
        event IntEventHandler SystemOpenDone;
        event IntEventHandler SystemCloseDone;
        event TransactionAmountInfoEventHandler TransactionAmountInfo;
        event StateChangeEventHandler StateChange;
        event IntEventHandler ReconciliationReportDone;
        event IntEventHandler LocalVerificationDone;
        event IntEventHandler LocalPinDone;
        event CheckReversalEventHandler CheckReversal;
        event CardDataEventHandler CardData;
        event AuthorizationDoneEventHandler AuthorizationDone;
        event MakeChoiceEventHandler MakeChoice;
        event PreviousTransactionStatusDoneEventHandler PreviousTransactionStatusDone;
        event ErrorOccuredEventHandler ErrorOccured;
        event VoidEventHandler ReadyForCommit;
        event JournalDataEventHandler JournalData;
        event PrintDataEventHandler PrintData;
        event CheckStopListRequestEventHandler CheckStopListRequest;
        event VoidEventHandler CheckCardInsertedCorrectly;
        event IntEventHandler TransactionDone;
        event TransactionDataEventHandler TransactionData;
        event TerminalDisplayContentEventHandler TerminalDisplayContent;
        event IntEventHandler OpenTerminalDone;
        event IntEventHandler FlushDone;
        event IntEventHandler CloseTerminalDone;

        int Init();
        int OpenTerminal();
        int CloseTerminal();
        int Flush();
        int GetVersion(ref string version);
        int GetDiagnostics(ref string diagnostics);
        int Purchase(int purchaseType, int cashback);
        int SetAmount(int amount, string currency, string transactionId);
        int SetPartOfAmount(int amount, string currency, string transactionId, int amountType);
        int CardInsertedCorrectly(int value);
        int GetCardName(ref string cardName);
        int GetCardPan(ref string pan);
        int GetICCCardData(ref string aid, ref string applicationLabel);
        int Cancellation(int amount, string currency, int refStan, string refTransactionId);
        int Refund(int refundType);
        int Commit();
        int GetLastResult(ref string cardData, ref int amount);
        int PrintReceiptCopy();
        int WriteText(string text);
        int ClearAll();
        int CheckStopList(int checkType, string authorizationNumber);
        int VerifySignature(int verified);
        int ClockSync();
    }
}
