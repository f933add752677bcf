/*
 * Holds purchase-analysis tags from a response. SUR is read as a surcharge in cents and added into
 * the transaction total.
 */
namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    public class PurchaseAnalysisData
    {
        public string RFN { get; set; }
        public string REF { get; set; }
        public string HRC { get; set; }
        public string HRT { get; set; }
        public int SUR { get; set; }
        public int AMT { get; set; }
    }
}
