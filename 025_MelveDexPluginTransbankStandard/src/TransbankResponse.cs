/*
 * Holds the outcome of one Transbank exchange: its transaction type, four step result codes and
 * the parsed SPDH data. ToString serializes all of it to JSON, including the nested SPDHData minus
 * its [JsonIgnore] members.
 */
using MelveDex.Domain.EFT;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Transbank.Standard
{
    internal class TransbankResponse
    {
        internal TransbankResponse(TransactionType transactionType)
        {
            TransactionType = transactionType;
            // Every step result starts at 1 until it is overwritten, and SPDHData stays null until
            // it is assigned.
            InitializeTransactionResult = 1;
            ReadCardResult = 1;
            ProcessTransactionResult = 1;
            CancelTransactionResult = 1;
        }
        public TransactionType TransactionType { get; set; }
        public short InitializeTransactionResult { get; set; }
        public short ReadCardResult { get; set; }
        public short ProcessTransactionResult { get; set; }
        public short CancelTransactionResult { get; set; }
        public SPDHData SPDHData { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
