using System;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Request
{
    /// <summary>
    /// Carries the fields sent to the terminal for a sale, refund or void.
    /// </summary>
    internal class VIMRequest:IVIMRequest
    {
        public String ECRId { get; set; }               //Required :: The ID of the calling 'ECR'.
        public String TransactionId { get; set; }       //Required :: Transaction ID as defined by the ECR.
        public String OriginalTransactionId { get; set; }//Transaction Id from the original purchase command
        public String OriginalEFTTransactionId { get; set; }//EFTTransaction Id from the original purchase command
        public String OriginalAdditionalId { get; set; }//AdditionalId from the original purchase command
        public decimal TotalAmount { get; set; }        //Total amount of the transaction.
        public decimal CashbackAmount { get; set; }     //Amount of cashback that the customer receives.
        public CurrencyCode CurrencyType { get; set; }       //Required :: Type of the currency.
        public String Password { get; set; }            //Required :: Password for the transaction
        public String TerminalId { get; set; }            //Terminal Id, to be used to check if terminal is right one

        /// <summary>
        /// Password is always written as [HIDDEN], so this string can be logged without exposing
        /// it.
        /// </summary>
        public override String ToString()
        {
            return $"[{nameof(VIMRequest)}: " +
                $"{nameof(ECRId)}={ECRId}; " +
                $"{nameof(TransactionId)}={TransactionId}; " +
                $"{nameof(OriginalTransactionId)}={OriginalTransactionId}; " +
                $"{nameof(OriginalEFTTransactionId)}={OriginalEFTTransactionId}; " +
                $"{nameof(OriginalAdditionalId)}={OriginalAdditionalId}; " +
                $"{nameof(TotalAmount)}={TotalAmount}; " +
                $"{nameof(CashbackAmount)}={CashbackAmount}; " +
                $"{nameof(CurrencyType)}={CurrencyType}; " +
                $"{nameof(Password)}=[HIDDEN]; " +
                $"{nameof(TerminalId)}={TerminalId}" +
                $"]";
        }
    }
}
