/*
 * Gift card deactivation call: a POST to /giftcards/deactivate under the base endpoint, created
 * with an empty request body to fill before sending.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Deactivate : BaseRequest
    {

        public JSON.Request.Deactivate JsonRequest { get; set; }

        public Deactivate(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/giftcards/deactivate";
            this.JsonRequest = new JSON.Request.Deactivate();
        }
    }
}
