// Replacement for the acquirer's gift card (Ernex) API SDK: posts one transaction as XML to the gift
// card host (the address the plugin's setting names) and reads the host's XML receipt.
using System;
using System.Net.Http;
using System.Text;

namespace Moneris
{
    public class ErnexHttpsPostRequest
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly ErnexReceipt receipt;

        /// <summary>
        /// Sends at once: a host without a scheme is reached over https, a host with one as given.
        /// A failed post gives a receipt with no response code and the error as its message.
        /// </summary>
        public ErnexHttpsPostRequest(string host, string storeId, string apiToken, ErnexTransaction transaction)
        {
            string url = host.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || host.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                ? host : "https://" + host;
            url = url.TrimEnd('/') + "/gateway/ernex";
            string body = "<?xml version=\"1.0\"?><request><store_id>" + System.Security.SecurityElement.Escape(storeId) + "</store_id><api_token>"
                + System.Security.SecurityElement.Escape(apiToken) + "</api_token>" + transaction.toXML() + "</request>";
            try
            {
                using var content = new StringContent(body, Encoding.UTF8, "application/xml");
                using var response = Client.PostAsync(url, content).GetAwaiter().GetResult();
                receipt = new ErnexReceipt(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException || ex is System.Xml.XmlException)
            {
                receipt = ErnexReceipt.Error(ex.Message);
            }
        }

        public ErnexReceipt GetReceipt() => receipt;
    }
}
