/*
 * Plain data classes that Newtonsoft.Json fills from store and terminal listings. Each
 * JsonProperty ties a C# property to its wire key, and keys absent from the JSON leave the
 * property null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    internal class Stores
    {
        /// <summary>
        /// Unlike the other keys in these classes this one is capitalised; renaming the C# property
        /// does not change what is matched, only this attribute does.
        /// </summary>
        [JsonProperty(PropertyName = "Stores")]
        public List<StoreDetails> storesDetailsList { get; set; }
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }

    internal class StoreDetails
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "address")]
        public Address Address { get; set; }
    }

    internal class Terminals
    {
        [JsonProperty(PropertyName = "terminals")]
        public List<Terminal> terminalList { get; set; }
    }

    internal class Terminal
    {
        /// <summary>
        /// Terminal fields keep snake_case wire names, so the JSON must contain terminal_id and
        /// serial_number, not the C# spellings.
        /// </summary>
        [JsonProperty(PropertyName = "terminal_id")]
        public string terminalId { get; set; }
        [JsonProperty(PropertyName = "terminal_name")]
        public string terminalName { get; set; }
        [JsonProperty(PropertyName = "serial_number")]
        public string serialNumber { get; set; }
    }

    internal class Address
    {
        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
        [JsonProperty(PropertyName = "street_address_line_1")]
        public string streetAddressLine1 { get; set; }
        [JsonProperty(PropertyName = "street_address_line_2")]
        public string streetAddressLine2 { get; set; }
        [JsonProperty(PropertyName = "zipcode")]
        public string Zipcode { get; set; }
    }
}
