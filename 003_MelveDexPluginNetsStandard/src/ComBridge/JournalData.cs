using System;
namespace MelveDex.Plugin.Nets.Standard.ComBridge
{
    /// <summary>
    /// Member order matters: SetTransactionType converts the bridge's integer by position,
    /// 0=purchase through 5=reversal.
    /// </summary>
    public enum NetsTransactionType
    {
        PURCHASE,
        REFUND,
        ORIGINALAUTHORIZATION,
        SUPPAUTHORIZATION,
        CAPTURE,
        REVERSAL
    }

    /// <summary>
    /// Snapshot of one journal entry from the terminal; Amount is in minor units, for example 12550
    /// for 125.50.
    /// </summary>
    public class JournalData
    {
        /*
            Manus pagina 26
            
            @apiParam {string} batchNumber Identifies the settlement (Z-report/X_report) with the settlementId in the sybeno transaction logging system
            @apiParam {string} reconciliationDate Identifies reconciliationDate of the settlement (Z-report) where the data for the transaction where reported to and acquired.
            @apiParam {int} reconciliationIndicator Identifies if the settlement where for one txn-type: 1: per txn-type; 0: all transactions (for each one transaction for X and Z report) 
            @apiParam {int} amount Amount in cent, reconciled in the configured settlement (Z-report/X_report)
            @apiParam {string} currency Currency identified by ISO code like “NOK”
            @apiParam {int} cardReconciliationCounterId Identifies the card- reconciliation counter, by a String identifier
            @apiParam {string} cardReconciliationCounterName Identifies the unique card-reconciliationcounter. Identifies the location where the transaction was performed. Is of format CUST/6 (CUSTOMER.SHOPID of length 6).
            @apiParam {int} hasFinancieImpact: 1; not included not in the total for the batch: 0
            @apiParam {int} stan The stansan
            @apiParam {string} psamId PSAM ID
            @apiParam {string} pan The Primary Account Number (PAN) that is masked all but the first six digits and the last four digits (natural 16 digits)
            @apiParam {string} responseCode 
            @apiParam {string} transactionId Available at least for purchases. It is the unique identifier for the transaction, is the same as the local transaction identifier. 
            @apiParam {int} transactionType One in the list: 0=purchase, 1=refund, 2=Original Authorization, 3=Supp authorization, 4=Capture, 5=Reversal
        */
        /// <summary>
        /// getter
        /// </summary>
        public string BatchNumber { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string ReconciliationDate { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public int ReconciliationIndicator { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string Currency { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public int CardReconciliationCounterId { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string CardReconciliationCounterName { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public int HasFinancielImpact { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public int Stan { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string PsamId { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string Pan { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string ResponseCode { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public string TransactionId { get; set; }
        /// <summary>
        /// getter
        /// </summary>
        public NetsTransactionType TransactionType { get; set; }
        
        public void SetTransactionType(int type)
        {
            NetsTransactionType trans_type = NetsTransactionType.PURCHASE;
            // TryParse on the numeric string maps 0 to PURCHASE up to 5 to REVERSAL by declaration
            // order; unlike Enum.IsDefined it also accepts other numbers, so 9 is stored as an
            // undefined value 9, while a failed parse yields default 0 (PURCHASE).
            Enum.TryParse<NetsTransactionType>(type.ToString(), out trans_type);
            this.TransactionType = trans_type;
        }

        override public string ToString()
        {
            // Includes the masked PAN and all fields, so this string goes wherever the object is
            // logged.
            return string.Format(
                "[JournalData: BatchNumber={0}; ReconciliationDate={1}; ReconciliationIndicator={2}; Amount={3}; Currency={4}; CardReconciliationCounterId={5}; CardCeconciliationCounterName={6}; HasFinancielImpact={7}; Stan={8}; PsamId={9}; Pan={10}; ResponseCode={11}; TransactionId={12}; TransactionType={13}]",
                BatchNumber, ReconciliationDate, ReconciliationIndicator, Amount, Currency, CardReconciliationCounterId,
                CardReconciliationCounterName, HasFinancielImpact, Stan, PsamId, Pan, ResponseCode, TransactionId, TransactionType);
        }
    }
}
