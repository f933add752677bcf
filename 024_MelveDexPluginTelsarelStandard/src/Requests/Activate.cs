/*
 * Gift card activation call: a POST to /giftcards/activate under the base endpoint, created with
 * an empty request body to fill before sending.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Activate : BaseRequest
    {

        public JSON.Request.Activate JsonRequest { get; set; }

        public Activate(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/giftcards/activate";
            this.JsonRequest = new JSON.Request.Activate();
        }
    }
}
