/*
 * Flattens a parsed RedebanMessage into named string properties, one per field type in
 * RedebanField. The constructor sets the initialize, process and cancel results to 1, copies the
 * field values, then derives ReadCardResult from the card number. Fields the terminal did not send
 * stay null, and ToString turns the whole object into JSON.
 */
using System;
using MelveDex.Domain.EFT;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Redeban
{
	[Serializable]
    internal class RedebanResponse
    {
        public TransactionType TransactionType { get; set; }
        public short InitializeTransactionResult { get; set; }
        public short ReadCardResult { get; set; }
        public short ProcessTransactionResult { get; set; }
        public short CancelTransactionResult { get; set; }
        public string TransactionResponseCode { get; set; }
        public string AuthorizationCode { get; set; }
        public string POSEntryMode { get; set; }
        public string CardNumber { get; set; }
        public string AdditionalReference { get; set; }
        public string CashierCode { get; set; }
        public string AccountType { get; set; }
        public string Franchise { get; set; }
        public string TransactionAmount { get; set; }
        public string TransactionIVAValue { get; set; }
        public string TransactionBaseValue { get; set; }
        public string TipAmount { get; set; }
        public string TransactionINCValue { get; set; }
        public string PaymentReceiptNumber { get; set; }
        public string POSInvoiceNumber { get; set; }
        public string FeesToDeferPayment { get; set; }
        public string TypeOfAuthorizer { get; set; }
        public string DocumentType { get; set; }
        public string DocumentNumber { get; set; }
        public string TelephoneNumber { get; set; }
        public string BankCode { get; set; }
        public string AccountNumber { get; set; }
        public string CheckNumber { get; set; }
        public string RRN { get; set; } 
        public string TerminalNumber { get; set; }
        public string EstablishmentCode { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string PostDatedCheckDetail { get; set; }
        public string SupervisorPassword { get; set; }
        public string OperatorCode { get; set; }
        public string AdditionalInformationReceipt { get; set; }
        public string PreAuthorizationTransactionTimeValues { get; set; }
        public string PaymentInvoiceNumber { get; set; }
        public string AdditionalOperationInformation { get; set; }
        public string TransactionDiscount { get; set; }
        public string RechargeProviderUserPassword { get; set; }
        /// <summary>
        /// ReadCardResult is computed after ProcessRedebanMessage because it reads CardNumber.
        /// </summary>
        internal RedebanResponse(TransactionType transactionType, RedebanMessage message)
        {
            TransactionType = transactionType;
            InitializeTransactionResult = 1;
            ProcessTransactionResult = 1;
            CancelTransactionResult = 1;
            ProcessRedebanMessage(message);
            // -1 when no card number came back, or when its first six characters are "000000" and
            // everything from index 8 on is "0000". For example, "000000120000" gives -1 and
            // "123456789012" gives 0.
            ReadCardResult = string.IsNullOrEmpty(CardNumber) ? ((short)-1) : ((!(CardNumber.Substring(0, 6) == "000000") || !(CardNumber.Substring(8) == "0000")) ? ((short)0) : ((short)(-1)));
        }

        /// <summary>
        /// Each property takes the first field of the matching type through GetFieldValue; later
        /// duplicates are ignored.
        /// </summary>
        internal void ProcessRedebanMessage(RedebanMessage message)
        {
            TransactionResponseCode = message.GetFieldValue(RedebanField.transactionResponseCode);
            AuthorizationCode = message.GetFieldValue(RedebanField.authorizationCode);
            POSEntryMode = message.GetFieldValue(RedebanField.posEntryMode);
            CardNumber = message.GetFieldValue(RedebanField.cardNumber);
            AdditionalReference = message.GetFieldValue(RedebanField.additionalReference);
            CashierCode = message.GetFieldValue(RedebanField.cashierCode);
            AccountType = message.GetFieldValue(RedebanField.accountType);
            Franchise = message.GetFieldValue(RedebanField.franchise);
            TransactionAmount = message.GetFieldValue(RedebanField.transactionAmount);
            TransactionIVAValue = message.GetFieldValue(RedebanField.transactionIVAValue);
            TransactionBaseValue = message.GetFieldValue(RedebanField.transactionBaseValue);
            TipAmount = message.GetFieldValue(RedebanField.tipAmount);
            TransactionINCValue = message.GetFieldValue(RedebanField.transactionINCValue);
            PaymentReceiptNumber = message.GetFieldValue(RedebanField.paymentReceiptNumber);
            POSInvoiceNumber = message.GetFieldValue(RedebanField.posInvoiceNumber);
            FeesToDeferPayment = message.GetFieldValue(RedebanField.feesToDeferPayment);
            TypeOfAuthorizer = message.GetFieldValue(RedebanField.typeOfAuthorizer);
            DocumentType = message.GetFieldValue(RedebanField.documentType);
            DocumentNumber = message.GetFieldValue(RedebanField.documentNumber);
            TelephoneNumber = message.GetFieldValue(RedebanField.telephoneNumber);
            BankCode = message.GetFieldValue(RedebanField.bankCode);
            AccountNumber = message.GetFieldValue(RedebanField.accountNumber);
            CheckNumber = message.GetFieldValue(RedebanField.checkNumber);
            RRN = message.GetFieldValue(RedebanField.rrn);
            TerminalNumber = message.GetFieldValue(RedebanField.terminalNumber);
            EstablishmentCode = message.GetFieldValue(RedebanField.establishmentCode);
            Date = message.GetFieldValue(RedebanField.date);
            Time = message.GetFieldValue(RedebanField.time);
            PostDatedCheckDetail = message.GetFieldValue(RedebanField.postDatedCheckDetail);
            SupervisorPassword = message.GetFieldValue(RedebanField.supervisorPassword);
            OperatorCode = message.GetFieldValue(RedebanField.operatorCode);
            AdditionalInformationReceipt = message.GetFieldValue(RedebanField.additionalInformationReceipt);
            PreAuthorizationTransactionTimeValues = message.GetFieldValue(RedebanField.preAuthorizationTransactionTimeValues);
            PaymentInvoiceNumber = message.GetFieldValue(RedebanField.paymentInvoiceNumber);
            AdditionalOperationInformation = message.GetFieldValue(RedebanField.additionalOperationInformation);
            TransactionDiscount = message.GetFieldValue(RedebanField.transactionDiscount);
            RechargeProviderUserPassword = message.GetFieldValue(RedebanField.rechargeProviderUserPassword);
        }

        /// <summary>
        /// Serializes every public property exactly as received, including CardNumber,
        /// DocumentNumber and SupervisorPassword.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
