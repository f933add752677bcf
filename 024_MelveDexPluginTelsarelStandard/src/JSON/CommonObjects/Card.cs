/*
 * Newtonsoft.Json message shapes, each property mapped to a camel-case JSON key. Several
 * properties are dropped from serialized output when null or at their default value, so a partly
 * filled object gives a compact payload instead of explicit nulls.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects
{
    internal class Server
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    internal class Amount
    {
        /// <summary>
        /// Always written, even when zero.
        /// </summary>
        [JsonProperty("total")]
        public decimal Total { get; set; }

        /// <summary>
        /// Tax and Tip are left out when they equal 0; for example total 10, tax 0 and tip 2
        /// serialize as total and tip only.
        /// </summary>
        [JsonProperty("tax", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal Tax { get; set; }

        [JsonProperty("tip", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal Tip { get; set; }
    }

    internal class Clerk
    {
        [JsonProperty("numericId")]
        public int NumericId { get; set; }
    }

    internal class Receipt
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("printName")]
        public string PrintName { get; set; }

        [JsonProperty("printValue")]
        public string PrintValue { get; set; }
    }

    internal class Card
    {
        /// <summary>
        /// Token is never null after construction, but its Value is null and omitted, so a new Card
        /// serializes its token as an empty object and drops type while Type is null.
        /// </summary>
        public Card()
        {
            Token = new Token();
            Token.Value = null;
        }

        [JsonProperty("token", NullValueHandling = NullValueHandling.Ignore)]
        public Token Token { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
    }

    internal class Device
    {
        [JsonProperty("terminalId", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalId { get; set; }
    }

    internal class PurchaseCard
    {
        public PurchaseCard()
        {
            // Starts as an empty list, so it serializes as an empty array unless set to null,
            // which removes the key.
            ProductDescriptors = new System.Collections.Generic.List<string>();
        }

        [JsonProperty("customerReference", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerReference { get; set; }

        [JsonProperty("destinationPostalCode", NullValueHandling = NullValueHandling.Ignore)]
        public string DestinationPostalCode { get; set; }

        [JsonProperty("productDescriptors", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.List<string> ProductDescriptors { get; set; }
    }

    internal class Balance
    {
        /// <summary>
        /// A double, unlike the decimal amounts in Amount.
        /// </summary>
        [JsonProperty("amount")]
        public double Amount { get; set; }
    }

    internal class Customer
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }
    }

    internal class Amex
    {
        [JsonProperty("propertyCode")]
        public string PropertyCode { get; set; }
    }

    internal class UniversalToken
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class Merchant
    {
        [JsonProperty("mid")]
        public int Mid { get; set; }
    }

    internal class Token
    {
        /// <summary>
        /// Omitted when null, which is how Card's constructor leaves it.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    internal class GiftCardTransaction
    {
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
    }

    internal class GiftCard
    {
        /// <summary>
        /// Both keys are dropped when null, so an empty GiftCard serializes as an empty object.
        /// </summary>
        [JsonProperty("present", NullValueHandling = NullValueHandling.Ignore)]
        public string Present { get; set; }

        [JsonProperty("deactivationReason", NullValueHandling = NullValueHandling.Ignore)]
        public string DeactivationReason { get; set; }
    }
}
