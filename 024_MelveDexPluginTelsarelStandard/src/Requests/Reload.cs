/*
 * Gift card reload call: a POST to /giftcards/reload under the base endpoint, created with an
 * empty request body to fill before sending.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Reload : BaseRequest
    {

        public JSON.Request.Relaod JsonRequest { get; set; }

        public Reload(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/giftcards/reload";
            this.JsonRequest = new JSON.Request.Relaod();
        }
    }
}
