using Newtonsoft.Json;
using System;

namespace MelveDex.Plugin.Rapyd.JsonResponses
{ 
    /// <summary>
    /// Card payment method returned by Rapyd, mapped from snake_case JSON names. Expiry fields and
    /// last4 stay strings exactly as sent.
    /// </summary>
    public class PaymentMethodData
    {

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    [JsonProperty("id")]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    [JsonProperty("type")]
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets the category.
    /// </summary>
    /// <value>
    /// The category.
    /// </value>
    [JsonProperty("category")]
    public string Category { get; set; }

    /// <summary>
    /// Gets or sets the metadata.
    /// </summary>
    /// <value>
    /// The metadata.
    /// </value>
    [JsonProperty("metadata")]
    public Metadata Metadata { get; set; }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    /// <value>
    /// The image.
    /// </value>
    [JsonProperty("image")]
    public string Image { get; set; }

    /// <summary>
    /// Gets or sets the webhook URL.
    /// </summary>
    /// <value>
    /// The webhook URL.
    /// </value>
    [JsonProperty("webhook_url")]
    public string WebhookUrl { get; set; }

    /// <summary>
    /// Gets or sets the supporting documentation.
    /// </summary>
    /// <value>
    /// The supporting documentation.
    /// </value>
    [JsonProperty("supporting_documentation")]
    public string SupportingDocumentation { get; set; }

    /// <summary>
    /// Gets or sets the next action.
    /// </summary>
    /// <value>
    /// The next action.
    /// </value>
    [JsonProperty("next_action")]
    public string NextAction { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the last4.
    /// </summary>
    /// <value>
    /// The last4.
    /// </value>
    [JsonProperty("last4")]
    public string Last4 { get; set; }

    /// <summary>
    /// Gets or sets the acs check.
    /// </summary>
    /// <value>
    /// The acs check.
    /// </value>
    [JsonProperty("acs_check")]
    public string AcsCheck { get; set; }

    /// <summary>
    /// Gets or sets the CVV check.
    /// </summary>
    /// <value>
    /// The CVV check.
    /// </value>
    [JsonProperty("cvv_check")]
    public string CvvCheck { get; set; }

    /// <summary>
    /// Gets or sets the bin details.
    /// </summary>
    /// <value>
    /// The bin details.
    /// </value>
    [JsonProperty("bin_details")]
    public BinDetails BinDetails { get; set; }

    /// <summary>
    /// Gets or sets the expiration year.
    /// </summary>
    /// <value>
    /// The expiration year.
    /// </value>
    [JsonProperty("expiration_year")]
    public string ExpirationYear { get; set; }

    /// <summary>
    /// Gets or sets the expiration month.
    /// </summary>
    /// <value>
    /// The expiration month.
    /// </value>
    [JsonProperty("expiration_month")]
    public string ExpirationMonth { get; set; }       

    /// <summary>
    /// Gets or sets the fingerprint token.
    /// </summary>
    /// <value>
    /// The fingerprint token.
    /// </value>
    [JsonProperty("fingerprint_token")]
    public string FingerprintToken { get; set; }
}

    /// <summary>
    /// Card BIN details nested inside a payment method.
    /// </summary>
    public class BinDetails
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the brand.
        /// </summary>
        /// <value>
        /// The brand.
        /// </value>
        [JsonProperty("brand")]
        public string Brand { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>
        /// The country.
        /// </value>
        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets the bin number.
        /// </summary>
        /// <value>
        /// The bin number.
        /// </value>
        [JsonProperty("bin_number")]
        public string BinNumber { get; set; }        
    }
}
