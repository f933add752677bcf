/*
 * Holds the shapes of payment data read back from the payment API: a bare payment id, the full
 * payment status record with its line items, and a generic Data envelope. Amounts and prices are
 * strings here and CreatedAt is an int, while the request-side PaymentRequest carries an int
 * Amount.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Blikk.COM.Responses
{
    public class PaymentId
    {
        public string Id { get; set; }

        /// <summary>
        /// Builds the log text by hand, so an Id of "abc" gives "{ Id: abc}".
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            stringBuilder.Append($" Id: {Id}");
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }
    }

    public class PaymentResponse
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public string CancelMessage { get; set; }
        public string Amount { get; set; }
        public string Currency { get; set; }
        public List<PaymentItem> Items { get; set; }
        public string Source { get; set; }
        public string SourceReferenceId { get; set; }
        public int CreatedAt { get; set; }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    public class PaymentItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string UnitPrice { get; set; }
        public string TotalPrice { get; set; }
        public string Vat { get; set; }
        public string Discount { get; set; }
        public string Sku { get; set; }
        public string Upc { get; set; }
        public string Description { get; set; }
    }
    
    /// <summary>
    /// Wraps a payload that arrives under a Data property, with T as the inner payload type.
    /// </summary>
    internal class ResponseData<T>
    {
        public T Data { get; set; }
    }
}
