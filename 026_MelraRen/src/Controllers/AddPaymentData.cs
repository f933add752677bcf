/*
 * Models a JSON payload describing a customer and that customer's saved payment methods, and turns
 * it into log text. Newtonsoft.Json fills AddPaymentData, which holds a PaymentMethods wrapper.
 * That wrapper's Data list holds Datum entries, and each Datum may carry a BinDetails. Each
 * ToString calls down into the next, and identifiers pass through ResponseHandler.GetMaskedData
 * while Last4, Type and the expiry fields print as received.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MelraRen.Controllers
{ 
    public class Datum
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("last4")]
        public string Last4 { get; set; }

        [JsonProperty("bin_details")]
        public BinDetails BinDetails { get; set; }

        [JsonProperty("expiration_year")]
        public string ExpirationYear { get; set; }

        [JsonProperty("expiration_month")]
        public string ExpirationMonth { get; set; }

        [JsonProperty("next_action")]
        public string NextAction { get; set; }

        public override string ToString()
        {
            // Only Id is masked here; a null BinDetails prints as an empty value rather than
            // failing.
            return $"[Datum: \nID: {ResponseHandler.GetMaskedData(Id)}\nType: {Type}\nLast4: {Last4}\nBinDetails: {BinDetails?.ToString()}" +
                $"ExpirationYear: {ExpirationYear}\nExpirationMonth: {ExpirationMonth}\nNextAction: {NextAction}]\n";
        }
    }

    public class PaymentMethods
    {
        [JsonProperty("data")]
        public List<Datum> Data { get; set; }

        public override string ToString()
        {
            string dataString = string.Empty;

            // Each entry's text is followed by a newline, so an empty list yields only the header
            // line and the closing bracket.
            foreach (var datum in Data)
            {
                dataString += datum.ToString() + "\n";
            }
            return $"[PaymentMethods: \n{dataString}]";
        }
    }

    public class AddPaymentData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("payment_methods")]
        public PaymentMethods PaymentMethods { get; set; }

        [JsonProperty("default_payment_method")]
        public string DefaultPaymentMethod { get; set; }

        public override string ToString()
        {
            // ID, Name and DefaultPaymentMethod are masked; a null PaymentMethods contributes
            // nothing to the text.
            return $"[AddPaymentData: \nID: {ResponseHandler.GetMaskedData(Id)}\nName: {ResponseHandler.GetMaskedData(Name)}\n" +
                $"{PaymentMethods?.ToString()}DefaultPaymentMethod: {ResponseHandler.GetMaskedData(DefaultPaymentMethod)}]";
        }
    }
}
