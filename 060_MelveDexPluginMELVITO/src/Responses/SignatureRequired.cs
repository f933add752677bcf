/*
 * Signature prompt data: request id, POS reference and receipt text to sign; ToString renders it
 * as JSON.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.MELVITO.Responses
{
    internal class SignatureRequired
    {
        public string requestId { get; set; }
        public string posRefId { get; set; }
        public string receiptToSign { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
