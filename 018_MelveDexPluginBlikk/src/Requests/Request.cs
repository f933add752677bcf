/*
 * Request bodies sent to the payment API, serialized with Newtonsoft.Json.
 */
using System.Collections.Generic;
using MelveDex.Domain.EFT;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Blikk.Requests
{
    public class PaymentRequest
    {
        public int Amount { get; set; }
        public string Currency { get; set; }
        public List<PaymentItem> Items { get; set; }
        public string Source { get; set; }
        public string SourceReferenceId { get; set; }

    }
    
    /// <summary>
    /// Shares its name with the response-side PaymentItem but lives in another namespace, so a file
    /// that imports both namespaces must qualify it. This version has no TotalPrice or Discount.
    /// </summary>
    public class PaymentItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string UnitPrice { get; set; }
        public string Vat { get; set; }
        public string Sku { get; set; }
        public string Upc { get; set; }
        public string Description { get; set; }
    }

    public class CancelRequest
    {
        [JsonIgnore] // Since the Id should not be serialized within the request.
        public string Id { get; set; }
        
        public string CancelMessage { get; set; }
    }
}
