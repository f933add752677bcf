/*
 * Authorization call: a POST to /transactions/authorization under the base endpoint, created with
 * an empty JSON request body for the caller to fill in.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Authorization : BaseRequest
    {

        public JSON.Request.Authorization JsonRequest { get; set; }

        public Authorization(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/transactions/authorization";
            this.JsonRequest = new JSON.Request.Authorization();
        }
    }
}
