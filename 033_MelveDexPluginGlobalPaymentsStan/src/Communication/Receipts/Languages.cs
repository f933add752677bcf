/*
 * Supplies the fixed wording printed on payment receipts and reports in two languages, as two
 * implementations of IReceiptFields whose properties each return one string literal. Neither class
 * holds any state, so an instance can be shared and every read of a property returns the same
 * text. The mapper's methods take an IReceiptFields argument and read labels from it, so the
 * language of a receipt follows from which of these two objects the caller passes in. Short codes
 * such as MID and REF# come out the same in either language.
 */
using System;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    /// <summary>
    /// English wording. Casing is part of each literal, so status and heading labels such as
    /// APPROVED, CUSTOMER COPY and VOID SALE print in upper case, while field captions such as Card
    /// Number print in mixed case. A member added to IReceiptFields has to be given a value here
    /// and in the French class, since both implement the interface.
    /// </summary>
    internal class ReceiptFieldsEnglish : IReceiptFields
    {
        public string Accepted { get { return "ACCEPTED"; } }
        public string AccountType { get { return "Account Type"; } }
        public string Admin { get { return "Admin"; } }
        public string Amount { get { return "AMOUNT"; } }
        public string ApprovalCode { get { return "Approval Code"; } }
        /// <summary>
        /// The mapper returns this for status codes 00 and 01. Declined below is its fallback for
        /// every other status except 12, which maps to Cancelled.
        /// </summary>
        public string Approved { get { return "APPROVED"; } }
        public string Authorisation { get { return "Authorisation"; } }
        public string BatchNo { get { return "Batch#"; } }
        public string Cancel { get { return "Cancel"; } }
        public string Cancelled { get { return "CANCELLED"; } }
        public string CardNotSupported { get { return "Card Not Supported"; } }
        public string CardNumber { get { return "Card Number"; } }
        public string CardType { get { return "Card Type"; } }
        public string Cash { get { return "Cash"; } }
        public string CashAdvance { get { return "Cash Advance"; } }
        public string Cashback { get { return "Cashback"; } }
        public string CashRegister { get { return "Cash Register"; } }
        public string CheckOrSavings { get { return "Chequing or Savings"; } }
        public string Chequing { get { return "Chequing"; } }
        public string Chip { get { return "Chip"; } }
        public string Correction { get { return "Correction"; } }
        public string Customer { get { return "Customer"; } }
        public string CustomerCopy { get { return "CUSTOMER COPY"; } }
        public string Date { get { return "Date"; } }
        public string Debit { get { return "Debit"; } }
        /// <summary>
        /// Chosen instead of Sale when a transaction of type 00 carries card type 00, the same card
        /// code that GetCardTypeText names Debit.
        /// </summary>
        public string DebitSale { get { return "DEBIT SALE"; } }
        public string Declined { get { return "DECLINED"; } }
        public string Default { get { return "Default"; } }
        public string DemoMode { get { return "DEMO MODE"; } }
        public string Duplicate { get { return "Duplicate"; } }
        public string EndOfReport { get { return "END OF REPORT"; } }
        public string EmployeeID { get { return "Employee ID"; } }
        public string EnterPIN { get { return "Enter PIN"; } }
        public string Exp { get { return "Exp"; } }
        public string ExpiryDate { get { return "Expiry Date"; } }
        public string Failed { get { return "FAILED"; } }
        public string Host { get { return "Host"; } }
        public string InsertCard { get { return "Insert Card"; } }
        public string Interac { get { return "Interac Direct Payment"; } }
        public string Inv { get { return "Inv#"; } }
        public string InvalidCard { get { return "Invalid Card"; } }
        public string InvoiceNumber { get { return "Invoice Number"; } }
        public string Manual { get { return "Manual"; } }
        public string MerchantCopy { get { return "MERCHANT COPY"; } }
        /// <summary>
        /// The short codes MID and TID are used here rather than longer captions; the French class
        /// keeps MID unchanged but expands TID.
        /// </summary>
        public string MerchantID { get { return "MID"; } }
        public string MerchantName { get { return "Merchant Name"; } }
        public string MOTOPurchase { get { return "Mail/Phone Purchase"; } }
        public string MOTOSale { get { return "Mail/Phone Sale"; } }
        public string NotApproved { get { return "Not Approved"; } }
        public string NotCompleted { get { return "Not Completed"; } }
        public string OfflinePurchase { get { return "Offline Purchase"; } }
        public string OfflineSale { get { return "Off-line Sale"; } }
        public string Open { get { return "Open"; } }
        public string OutOfBalance { get { return "Out of Balance"; } }
        public string Payment { get { return "Payment"; } }
        public string PINPad { get { return "PINPad"; } }
        public string PleaseWait { get { return "Please Wait"; } }
        public string PreAuthComplete { get { return "Pre-Auth Completion"; } }
        public string PreAuthPurchase { get { return "Pre - Authorised Purchase"; } }
        /// <summary>
        /// The mapper returns this for transaction type 01, and PreAuthComplete for type 02.
        /// </summary>
        public string PreAuthSale { get { return "Pre-Authorised Sale"; } }
        public string PressOK { get { return "Press OK"; } }
        public string Proximity { get { return "Proximity"; } }
        public string Purchase { get { return "Purchase"; } }
        public string PurchaseCorrection { get { return "Purchase Correction"; } }
        public string PurchaseVoid { get { return "Purchase Void"; } }
        public string Reference { get { return "REF#"; } }
        /// <summary>
        /// Returned for transaction type 03. A void (type 05) whose original type is 03 gets
        /// RefundVoid instead.
        /// </summary>
        public string Refund { get { return "REFUND"; } }
        public string Refunds { get { return "Refunds"; } }
        public string RefundCorrection { get { return "Refund Correction"; } }
        /// <summary>
        /// RefundVoid and SaleVoid are what the mapper prints for type 05 when the original type is
        /// 03 or 00. Any other original type falls back to the plain Void label below.
        /// </summary>
        public string RefundVoid { get { return "VOID REFUND"; } }
        public string Reprint { get { return "Reprint"; } }
        public string Return { get { return "Return"; } }
        public string ReturnCorrection { get { return "Return Correction"; } }
        public string ReturnVoid { get { return "Return Void"; } }
        public string Sale { get { return "SALE"; } }
        public string Sales { get { return "Sales"; } }
        public string SaleVoid { get { return "VOID SALE"; } }
        public string Savings { get { return "Savings"; } }
        public string SettlementReport { get { return "SETTLEMENT RPT"; } }
        public string SettlementSuccess { get { return "SETTLEMENT SUCCESSFUL"; } }
        public string SettlementFail { get { return "SETTLEMENT FAILED"; } }
        public string Seq { get { return "Seq#"; } }
        public string SignatureLine { get { return "Signature Line"; } }
        public string Surcharge { get { return "Surcharge"; } }
        public string Swipecard { get { return "Swipe card"; } }
        public string SwipeCardOrEnterAccountNumber { get { return "Swipe Card or Enter Account Number"; } }
        public string Tax { get { return "Tax"; } }
        public string TelephoneAuthorisedPurchase { get { return "Telephone Authorised Purchase"; } }
        public string TelephoneAuthorisedSale { get { return "Telephone Authorised Sale"; } }
        public string TerminalID { get { return "TID"; } }
        public string ThankYou { get { return "Thank-You"; } }
        public string Time { get { return "Time"; } }
        public string Tip { get { return "Tip"; } }
        public string Tips { get { return "Tips"; } }
        public string Total { get { return "Total"; } }
        /// <summary>
        /// The generic label the mapper returns for any transaction type code it does not
        /// recognise, including null or empty.
        /// </summary>
        public string Transaction { get { return "Transaction"; } }
        public string TransactionCancelled { get { return "Transaction Cancelled"; } }
        public string TransactionType { get { return "Transaction Type"; } }
        public string TryAgain { get { return "Try Again"; } }
        public string Void { get { return "VOID"; } }
        public string Voids { get { return "Voids"; } }
        public string Welcome { get { return "Welcome"; } }
    }

    /// <summary>
    /// French wording for the same interface members. Several members share one string here
    /// although their English texts differ. Examples are MOTOPurchase and MOTOSale, OfflinePurchase
    /// and OfflineSale, PreAuthPurchase and PreAuthSale, Tip and Tips, Purchase and Sale, and
    /// PurchaseVoid and SaleVoid. As a result, a French receipt does not tell those pairs apart by
    /// their label.
    /// </summary>
    internal class ReceiptFieldsFrench : IReceiptFields
    {
        public string Accepted { get { return "ACCEPTE"; } }
        public string AccountType { get { return "Type de compte"; } }
        public string Admin { get { return "Gestion"; } }
        public string Amount { get { return "MONTANT"; } }
        public string ApprovalCode { get { return "Code Autor"; } }
        public string Approved { get { return "APPROUVE"; } }
        /// <summary>
        /// This value holds both the French and the English word, separated by a slash.
        /// </summary>
        public string Authorisation { get { return "Autor/Authorisation"; } }
        public string BatchNo { get { return "Lot No"; } }
        public string Cancel { get { return "Annulez"; } }
        public string Cancelled { get { return "ANNULEE"; } }
        public string CardNotSupported { get { return "Carte Non Supportee"; } }
        public string CardNumber { get { return "Numero de Carte"; } }
        public string CardType { get { return "Type de Carte"; } }
        public string Cash { get { return "Achat au Comptant"; } }
        public string CashAdvance { get { return "Avance de Fonds"; } }
        public string Cashback { get { return "Retrait argent"; } }
        public string CashRegister { get { return "Caisse"; } }
        public string CheckOrSavings { get { return "Cheque ou Epargne"; } }
        /// <summary>
        /// Chequing, ExpiryDate, PurchaseCorrection and ReturnVoid are the only values in this file
        /// with characters outside ASCII, either an accented letter or a curly apostrophe. The rest
        /// of the French text is written without accents.
        /// </summary>
        public string Chequing { get { return "Chèque"; } }
        public string Chip { get { return "Chip"; } }
        public string Correction { get { return "Correction"; } }
        public string Customer { get { return "Client"; } }
        public string CustomerCopy { get { return "COPIE DU CLIENT"; } }
        public string Date { get { return "Date"; } }
        public string Debit { get { return "Debit"; } }
        public string DebitSale { get { return "VENTE DEBIT"; } }
        public string Declined { get { return "REFUSE"; } }
        public string Default { get { return "Defaut"; } }
        public string DemoMode { get { return "MODE DEMO"; } }
        public string Duplicate { get { return "Duplicata"; } }
        public string EndOfReport { get { return "FIN DE RAPPORT"; } }
        public string EmployeeID { get { return "ID Employe"; } }
        public string EnterPIN { get { return "Entrez NIP"; } }
        public string Exp { get { return "Exp"; } }
        public string ExpiryDate { get { return "Date d’Expiration"; } }
        public string Failed { get { return "ECHOUE"; } }
        public string Host { get { return "Hote"; } }
        public string InsertCard { get { return "Inserer No. Compte"; } }
        public string Interac { get { return "Paiment direct Interac"; } }
        public string Inv { get { return "No fact"; } }
        public string InvalidCard { get { return "Carte Invalid"; } }
        public string InvoiceNumber { get { return "Numero de Fracture"; } }
        public string Manual { get { return "Manuel"; } }
        public string MerchantCopy { get { return "COPIE MARCHAND"; } }
        public string MerchantID { get { return "MID"; } }
        public string MerchantName { get { return "Nom de Marchand"; } }
        public string MOTOPurchase { get { return "Achat par correspendance"; } }
        public string MOTOSale { get { return "Achat par correspendance"; } }
        public string NotApproved { get { return "Non Approuve"; } }
        public string NotCompleted { get { return "Non Complete"; } }
        public string OfflinePurchase { get { return "Achat hors ligne"; } }
        public string OfflineSale { get { return "Achat hors ligne"; } }
        public string Open { get { return "Ouvert"; } }
        public string OutOfBalance { get { return "Hors balance"; } }
        public string Payment { get { return "Paiement"; } }
        public string PINPad { get { return "Clevier"; } }
        /// <summary>
        /// The literal ends with a space, so it is one character longer than its visible text when
        /// measured or padded.
        /// </summary>
        public string PleaseWait { get { return "Patienter S.V.P "; } }
        public string PreAuthComplete { get { return "CONCLUSION PREAUT"; } }
        public string PreAuthPurchase { get { return "PREAUTORISATION"; } }
        /// <summary>
        /// Same text as PreAuthPurchase. Transaction type 01 prints PREAUTORISATION on a French
        /// receipt.
        /// </summary>
        public string PreAuthSale { get { return "PREAUTORISATION"; } }
        public string PressOK { get { return "Et OK"; } }
        public string Proximity { get { return "Proximite"; } }
        public string Purchase { get { return "VENTE"; } }
        public string PurchaseCorrection { get { return "Correction d’Achat"; } }
        public string PurchaseVoid { get { return "VENTE ANNULE"; } }
        public string Reference { get { return "REF#"; } }
        public string Refund { get { return "RETOUR"; } }
        public string Refunds { get { return "Retours"; } }
        public string RefundCorrection { get { return "Correction de Remboursement"; } }
        public string RefundVoid { get { return "ANNULATION RETOUR"; } }
        public string Reprint { get { return "Re-Imprime"; } }
        public string Return { get { return "Retour"; } }
        public string ReturnCorrection { get { return "Correction de Retour"; } }
        public string ReturnVoid { get { return "Retour Annulé"; } }
        /// <summary>
        /// Same text as Purchase. A French non-debit sale prints VENTE, while a sale with card type
        /// 00 prints VENTE DEBIT.
        /// </summary>
        public string Sale { get { return "VENTE"; } }
        public string Sales { get { return "Ventes"; } }
        /// <summary>
        /// Same text as PurchaseVoid. A French void whose original type is 00 prints VENTE ANNULE.
        /// </summary>
        public string SaleVoid { get { return "VENTE ANNULE"; } }
        public string Savings { get { return "Epargne"; } }
        public string SettlementReport { get { return "RAP REGLEMENT"; } }
        public string SettlementSuccess { get { return "REGLEMENT ACCOMPLI"; } }
        public string SettlementFail { get { return "REGLEMENT ECHOUE"; } }
        public string Seq { get { return "No seq"; } }
        public string SignatureLine { get { return "Line de Signature"; } }
        public string Surcharge { get { return "Surcharge"; } }
        public string Swipecard { get { return "Glissez Carte"; } }
        public string SwipeCardOrEnterAccountNumber { get { return "Glissez ou entrez no. de Compte"; } }
        public string Tax { get { return "Tax"; } }
        public string TelephoneAuthorisedPurchase { get { return "Achat par telephone"; } }
        public string TelephoneAuthorisedSale { get { return "Achat Autorise par telephone"; } }
        /// <summary>
        /// Here the French class expands TID to ID Term, whereas MerchantID and Reference keep the
        /// same code in both languages.
        /// </summary>
        public string TerminalID { get { return "ID Term"; } }
        public string ThankYou { get { return "Merci"; } }
        public string Time { get { return "Heure"; } }
        /// <summary>
        /// Tip and Tips share one abbreviated value, so singular and plural captions print
        /// identically in French.
        /// </summary>
        public string Tip { get { return "Pourb"; } }
        public string Tips { get { return "Pourb"; } }
        public string Total { get { return "Total"; } }
        public string Transaction { get { return "Transaction"; } }
        public string TransactionCancelled { get { return "Transaction Annule"; } }
        public string TransactionType { get { return "Type de Transaction"; } }
        public string TryAgain { get { return "Recommencez SVP"; } }
        /// <summary>
        /// Unlike the English VOID, this fallback label, used for voids with an unrecognised
        /// original type, is in mixed case.
        /// </summary>
        public string Void { get { return "Annule"; } }
        public string Voids { get { return "Annulations"; } }
        public string Welcome { get { return "Bonjour"; } }
    }
}
