/*
 * Holds the data part of a receipt reply: amount, receipt and transaction type, subject, date,
 * time, status text and identifier, lists of clearing, payment and merchant details, and whether a
 * signature line is required.
 */
using System.Collections.Generic;

namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects {
    public class Data {
        public AmountAndCurrency AmountAndCurrency { get; set; }
        public ReceiptType ReceiptType { get; set; }
        public TransactionType TransactionType { get; set; }
        public Subject Subject { get; set; }
        public Date Date { get; set; }
        public Time Time { get; set; }
        public StatusText StatusText { get; set; }
        public Identifier Identifier { get; set; }
        public List<ClearingDetail> ClearingDetails { get; set; }
        public List<PaymentDetail> PaymentDetails { get; set; }
        public bool SignatureLineRequired { get; set; }
        public List<MerchantDetail> MerchantDetails { get; set; }
    }
}
