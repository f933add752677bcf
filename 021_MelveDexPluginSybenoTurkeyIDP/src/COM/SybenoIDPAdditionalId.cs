/*
 * Holds the identifiers and amounts of one IDP transaction and maps them to and from JSON using
 * the lower-case key names in the JsonProperty attributes. The object can be built empty, with
 * every number zero and every string empty, or rebuilt from a JSON string that is parsed into a
 * temporary instance and then copied field by field. ToString produces the reverse JSON form, so a
 * saved string can be fed back into the string constructor.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    using Newtonsoft.Json;

    public class SybenoIDPAdditionalId
    {
        /// <summary>
        /// Ignoring nulls only matters for the string properties, because numeric properties can
        /// never be null; BankId 0 is still written as "bankid":0.
        /// </summary>
        [JsonProperty("bankid", NullValueHandling = NullValueHandling.Ignore)]
        public ushort BankId { get; set; }

        [JsonProperty("rrn", NullValueHandling = NullValueHandling.Ignore)]
        public string RRN { get; set; }

        [JsonProperty("batch", NullValueHandling = NullValueHandling.Ignore)]
        public string Batch { get; set; }

        [JsonProperty("stan", NullValueHandling = NullValueHandling.Ignore)]
        public string Stan { get; set; }

        [JsonProperty("authnum", NullValueHandling = NullValueHandling.Ignore)]
        public string AuthNumber { get; set; }

        [JsonProperty("transrefcode", NullValueHandling = NullValueHandling.Ignore)]
        public string TransRefCode { get; set; }

        [JsonProperty("transdate", NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionDate { get; set; }

        [JsonProperty("merchantid", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantId { get; set; }

        [JsonProperty("terminalid", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalId { get; set; }

        [JsonProperty("transuniqueid", NullValueHandling = NullValueHandling.Ignore)]
        public string TransUniqueID { get; set; }

        [JsonProperty("installmentcount", NullValueHandling = NullValueHandling.Ignore)]
        public int InstallmentCount { get; set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public uint Amount { get; set; }

        [JsonProperty("authorizedamount", NullValueHandling = NullValueHandling.Ignore)]
        public uint AuthorizedAmount { get; set; }

        [JsonProperty("transtype", NullValueHandling = NullValueHandling.Ignore)]
        public int  TransType { get; set; }

        [JsonProperty("subtranstype", NullValueHandling = NullValueHandling.Ignore)]
        public int SubTransType { get; set; }
        /// <summary>
        /// Passes null so the else branch below fills in the empty defaults.
        /// </summary>
        public SybenoIDPAdditionalId() : this(null)
        {
        }

        public SybenoIDPAdditionalId(string json)
        {
            // Both null and "" take the default branch instead of going to the parser.
            if (!string.IsNullOrEmpty(json))
            {
                // Newtonsoft builds this temporary object through the parameterless constructor,
                // so a key missing from the JSON keeps "" or 0. Because of
                // NullValueHandling.Ignore, an explicit JSON null is also skipped and keeps "".
                var obj = JsonConvert.DeserializeObject<SybenoIDPAdditionalId>(json);
                this.BankId = obj.BankId;
                this.RRN = obj.RRN;
                this.Batch = obj.Batch;
                this.Stan = obj.Stan;
                this.AuthNumber = obj.AuthNumber;
                this.TransRefCode = obj.TransRefCode;
                this.TransactionDate = obj.TransactionDate;
                this.MerchantId = obj.MerchantId;
                this.TerminalId = obj.TerminalId;
                this.TransUniqueID = obj.TransUniqueID;
                this.InstallmentCount = obj.InstallmentCount;
                this.Amount = obj.Amount;
                this.AuthorizedAmount = obj.AuthorizedAmount;
                this.TransType = obj.TransType;
                this.SubTransType = obj.SubTransType;
            }
            else
            {
                // Strings default to "" rather than null, so a default instance serializes every
                // key, including the string ones.
                this.BankId = 0;
                this.Amount = 0;
                this.AuthorizedAmount = 0;
                this.TransType = 0;
                this.SubTransType = 0;
                this.InstallmentCount = 0;
                this.RRN = "";
                this.Stan = "";
                this.Batch = "";
                this.AuthNumber = "";
                this.TransRefCode = "";
                this.TransactionDate = "";
                this.MerchantId = "";
                this.TerminalId = "";
                this.TransUniqueID = "";
            }

        }

        public override string ToString()
        {
            // Output uses the attribute key names, so it round-trips through the string
            // constructor.
            return JsonConvert.SerializeObject(this);
        }
    }
}
