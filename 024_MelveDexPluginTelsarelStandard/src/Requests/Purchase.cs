/*
 * Sale call: a POST to /transactions/sale under the base endpoint. It is created with an empty
 * JSON request body that the caller fills before the request is sent.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Purchase : BaseRequest
    {
        public JSON.Request.Purchase JsonRequest { get; set; }

        public Purchase(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/transactions/sale";
            this.JsonRequest = new JSON.Request.Purchase();
        }
    }
}
