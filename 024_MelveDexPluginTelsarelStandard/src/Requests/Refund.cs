/*
 * Refund call: a POST to /transactions/refund under the base endpoint, created with an empty JSON
 * request body to fill before sending.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Refund : BaseRequest
    {

        public JSON.Request.Refund JsonRequest { get; set; }

        public Refund(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/transactions/refund";
            this.JsonRequest = new JSON.Request.Refund();
        }
    }
}
