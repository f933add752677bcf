using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonResponses
{
    /// <summary>
    /// Empty placeholder types. Newtonsoft.Json ignores properties they do not declare, so JSON
    /// objects bound to them deserialize without error.
    /// </summary>
    public class Metadata
{
}

public class VisualCodes
{
}

public class TextualCodes
{
}

/// <summary>
/// Ewallet split of a payment. Amount and RefundedAmount are decimal to keep exact currency values,
/// and Percent is a whole number.
/// </summary>
public class Ewallet
{
    /// <summary>
    /// Gets or sets the ewallet id.
    /// </summary>
    /// <value>
    /// The ewallet id.
    /// </value>
    [JsonProperty("ewallet_id")]
    public string EwalletId { get; set; }

    /// <summary>
    /// Gets or sets the amount.
    /// </summary>
    /// <value>
    /// The amount.
    /// </value>
    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Gets or sets the percent.
    /// </summary>
    /// <value>
    /// The percent.
    /// </value>
    [JsonProperty("percent")]
    public int Percent { get; set; }

    /// <summary>
    /// Gets or sets the refunded amount.
    /// </summary>
    /// <value>
    /// The refunded amount.
    /// </value>
    [JsonProperty("refunded_amount")]
    public decimal RefundedAmount { get; set; }
}

public class PaymentMethodOptions
{
}

public class RemitterInformation
{
}

}
