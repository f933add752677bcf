/*
 * One request shape shared by every transaction kind the plugin sends, each property mapped
 * through JsonProperty to a camelCase field of the JSON body. Properties left unset keep their
 * defaults: null strings, false for DisablePrinting and 0 for TimeToLive.
 */
using MelveDex.Domain.EFT;
using Newtonsoft.Json;

namespace MelveDex.Plugin.RapydCloudLink.Requests
{
    internal class TransactionRequest:ICloudLinkRequest
    {
        [JsonProperty("uti")]
        public string Uti { get; set; }

        /// <summary>
        /// Amount is text, not a number, so its format is fixed by whoever fills it in.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("disablePrinting")]
        public bool DisablePrinting { get; set; }

        [JsonProperty("referenceId")]
        public string ReferenceId { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("pollId")]
        public string PollId { get; set; }

        [JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("timeToLive")]
        public int TimeToLive { get; set; }

        [JsonProperty("endStateApplication")]
        public string EndStateApplication { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of the body; it only tells local code which kind of request
        /// this is, and the constructor requires it.
        /// </summary>
        [JsonIgnore]
        public TransactionType TransactionType { get; set; }

        public TransactionRequest(TransactionType transactionType)
        {
            TransactionType = transactionType;
        }

        /// <summary>
        /// Lists every property one per line, TransactionType included although it is never
        /// serialised, and DeviceToken appears in the text as well.
        /// </summary>
        public override string ToString()
        {
            return "[TransactionRequest: \n" +
                $"Uti={Uti}; \n" +
                $"Amount={Amount}; \n" +
                $"DisablePrinting={DisablePrinting}; \n" +
                $"ReferenceId={ReferenceId}; \n" +
                $"Language={Language}; \n" +
                $"PollId={PollId}; \n" +
                $"DeviceToken={DeviceToken}; \n" +
                $"CorrelationId={CorrelationId}; \n" +
                $"TimeToLive={TimeToLive}; \n" +
                $"EndStateApplication={EndStateApplication}; \n" +
                $"TransactionType={TransactionType};]";
        }
    }
}
