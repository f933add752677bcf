/*
 * Gift card balance inquiry: a POST to /giftcards/balance under the base endpoint, created with an
 * empty request body to fill before sending.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Balance : BaseRequest
    {

        public JSON.Request.Balance JsonRequest { get; set; }

        public Balance(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/giftcards/balance";
            this.JsonRequest = new JSON.Request.Balance();
        }
    }
}
