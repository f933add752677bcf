/*
 * Carries the amount, currency, request type and extra data of the most recent request, kept in
 * memory by StoreService.
 */
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.FreedomPay.Services
{
    internal class FreedomPayRequest
    {
        public decimal Amount { get; set; }

        public CurrencyCode CurrencyCode { get; set; }
        
        public string RequestType { get; set; }

        public List<AdditionalData> AdditionalData { get; set; }
    }
}
