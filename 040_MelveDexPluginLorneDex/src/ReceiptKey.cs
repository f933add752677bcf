/*
 * Declares the keys for receipt fields, and the response code string that ResponseConstant uses to
 * mark DCC information.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.LorneDex
{
    public enum ReceiptKey
    {
        Resultcode,
        Text,
        Amount,
        AmountFC,
        ExchangeRate,
        MarkUp,
        Commission,
        Bank
    }

    internal static class ResponseConstant
    {
        public const string DCC_INFORMATION = "198";
    }
}
