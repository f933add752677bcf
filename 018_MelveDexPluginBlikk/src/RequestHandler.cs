/*
 * Builds the outgoing payment and cancel bodies from host requests.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Blikk.Requests;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Blikk
{
    internal class RequestHandler : IRequestHandler
    {
        private IPluginLogger _pluginLogger;
        public RequestHandler(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public PaymentRequest CreatePurchaseRequest(PurchaseRequest request)
        {
            // The decimal total is cast to int, dropping any fraction, so 1499.99 becomes 1499;
            // Items is always empty, and the source reference is a new value on each call.
            return new PaymentRequest()
            {
                Amount = (int)request.AmountBreakdown.TotalAmount,
                Currency = request.AmountBreakdown.CurrencyCode.ToString(),
                Items = new List<PaymentItem>(),
                Source = "melvedex-v1",
                SourceReferenceId = GenerateSourceReferenceId()
            };
        }

        public CancelRequest CreateCancelRequest(string id, string cancelMessage)
        {
            return new CancelRequest()
            {
                Id = id, 
                CancelMessage = cancelMessage  
            };
        }


        private string GenerateSourceReferenceId()
        {
            // A new GUID per call keeps every reference distinct: the prefix followed by 36 GUID
            // characters.
            return "melvedex-" + Guid.NewGuid().ToString();
        }

    }
}
