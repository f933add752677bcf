/*
 * Transaction lookup: a GET on /transactions/invoice under the base endpoint, with no JSON body
 * property.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class GetTransaction : BaseRequest
    {
        public GetTransaction(ISettingsService ss) : base(ss)
        {
            this.Method = Method.GET;
            this.URL = "/transactions/invoice";
        }
    }
}
