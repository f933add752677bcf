/*
 * Declares an internal set of get-only string properties, so code that builds receipt text can
 * read all of it through one object. Any class that implements it must supply every member. No
 * setters are declared here, so callers holding this interface can read values but not assign
 * them. Many members come in related groups, such as paired transaction names and their correction
 * and void forms.
 */
namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    using System;
    using MelveDex.Domain.EFT;
    
    /// <summary>
    /// Internal, so it can be implemented and referenced only within this assembly.
    /// </summary>
    internal interface IReceiptFields
    {
        string Accepted { get; }

        string AccountType { get; }

        string Admin { get; }

        string Amount { get; }

        string ApprovalCode { get; }

        string Approved { get; }

        string Authorisation { get; }

        string BatchNo { get; }

        string Cancel { get; }

        string Cancelled { get; }

        string CardNotSupported { get; }

        string CardNumber { get; }

        string CardType { get; }

        string Cash { get; }

        string CashAdvance { get; }

        string Cashback { get; }

        string CashRegister { get; }

        /// <summary>
        /// CheckOrSavings is a member of its own, apart from the Chequing and Savings members
        /// below.
        /// </summary>
        string CheckOrSavings { get; }

        string Chequing { get; }

        string Chip { get; }

        string Correction { get; }

        string Customer { get; }

        string CustomerCopy { get; }

        string Date { get; }

        string Debit { get; }

        string DebitSale { get; }

        string Declined { get; }

        string Default { get; }

        string DemoMode { get; }

        string Duplicate { get; }

        string EndOfReport { get; }

        string EmployeeID { get; }

        string EnterPIN { get; }

        /// <summary>
        /// Exp and ExpiryDate are distinct members, as are Inv and InvoiceNumber, and each one must
        /// be implemented.
        /// </summary>
        string Exp { get; }

        string ExpiryDate { get; }

        string Failed { get; }

        string Host { get; }

        string InsertCard { get; }

        string Interac { get; }

        string Inv { get; }

        string InvalidCard { get; }

        string InvoiceNumber { get; }

        string Manual { get; }

        string MerchantCopy { get; }

        string MerchantID { get; }

        string MerchantName { get; }

        /// <summary>
        /// MOTO, offline, pre-authorisation and telephone-authorised kinds each have both a
        /// Purchase and a Sale member, so an implementation must provide text for both even if they
        /// read alike.
        /// </summary>
        string MOTOPurchase { get; }

        string MOTOSale { get; }

        string NotApproved { get; }

        string NotCompleted { get; }

        string OfflinePurchase { get; }

        string OfflineSale { get; }

        string Open { get; }

        string OutOfBalance { get; }

        string Payment { get; }

        string PINPad { get; }

        string PleaseWait { get; }

        string PreAuthComplete { get; }

        string PreAuthPurchase { get; }

        string PreAuthSale { get; }

        string PressOK { get; }

        string Proximity { get; }

        /// <summary>
        /// Purchase, Sale and the plural Sales are three separate members, and the caller's choice
        /// among them decides which text appears.
        /// </summary>
        string Purchase { get; }

        string PurchaseCorrection { get; }

        string PurchaseVoid { get; }

        string Reference { get; }

        /// <summary>
        /// Refund and Return each also have a Correction and a Void member, and Refunds is a
        /// separate plural member, like Tips and Voids.
        /// </summary>
        string Refund { get; }

        string Refunds { get; }

        string RefundCorrection { get; }

        string RefundVoid { get; }

        string Reprint { get; }

        string Return { get; }

        string ReturnCorrection { get; }

        string ReturnVoid { get; }

        string Sale { get; }

        string Sales { get; }

        string SaleVoid { get; }

        string Savings { get; }

        string SettlementReport { get; }

        string SettlementSuccess { get; }

        string SettlementFail { get; }

        string Seq { get; }

        string SignatureLine { get; }

        string Surcharge { get; }

        string Swipecard { get; }

        string SwipeCardOrEnterAccountNumber { get; }

        string Tax { get; }

        string TelephoneAuthorisedPurchase { get; }

        string TelephoneAuthorisedSale { get; }

        string TerminalID { get; }

        string ThankYou { get; }

        string Time { get; }

        string Tip { get; }

        string Tips { get; }

        string Total { get; }

        string Transaction { get; }

        string TransactionCancelled { get; }

        string TransactionType { get; }

        string TryAgain { get; }

        string Void { get; }

        string Voids { get; }

        string Welcome { get; }
    }
}
