/*
 * Capture call: a POST to /transactions/capture under the base endpoint, created with an empty
 * JSON request body for the caller to fill.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Capture : BaseRequest
    {
        public JSON.Request.Capture JsonRequest { get; set; }

        public Capture(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/transactions/capture";
            this.JsonRequest = new JSON.Request.Capture();
        }
    }
}
