/*
 * Access-token exchange call: a POST to /credentials/accesstoken under the base endpoint, created
 * with an empty JSON request body for the caller to fill.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Request;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class AccessTokenExchange : BaseRequest
    {

        public JSON.Request.AccessTokenExchange JsonRequest { get; set; }

        public AccessTokenExchange(ISettingsService ss) : base(ss)
        {
            this.Method = Method.POST;
            this.URL = "/credentials/accesstoken";
            this.JsonRequest = new JSON.Request.AccessTokenExchange();
        }
    }
}
