using System;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Request
{
    /// <summary>
    /// The fields of a terminal request that the DAL reads for a sale, refund or void.
    /// </summary>
    internal interface IVIMRequest
    {
        String ECRId { get; set; }
        String TransactionId { get; set; }
        String OriginalAdditionalId { get; set; }
        decimal TotalAmount { get; set; }
        decimal CashbackAmount { get; set; }
        CurrencyCode CurrencyType { get; set; }
        String Password { get; set; }
    }
}
