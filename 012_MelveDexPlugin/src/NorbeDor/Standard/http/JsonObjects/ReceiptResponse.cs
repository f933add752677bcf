/*
 * Wraps a receipt reply as a status string and its Data payload.
 */
namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects {

    public class ReceiptResponse {
        public string status { get; set; }
        public Data data { get; set; }
    }

}
