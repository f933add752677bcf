/*
 * Holds a transaction id and type, both initialised to empty strings so neither starts out null.
 */
using System;

namespace MelveDex.Plugin.RazorPay.Models
{
    internal class RecoveryTransactionData
    {
        public RecoveryTransactionData()
        {
            TransactionId = String.Empty;
            TransactionType = String.Empty;
        }
        public string TransactionId { get; set; }
        public string TransactionType { get; set; }
    }
}
