/*
 * Void call: a DELETE on /transactions/invoice, the same path the lookup reads, with no body.
 */
using MelveDex.Domain;
using MelveDex.Plugin.Telsarel.Standard.JSON.Response;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class Void : BaseRequest
    {
        public Void(ISettingsService ss) : base(ss)
        {
            this.Method = Method.DELETE;
            this.URL = "/transactions/invoice";
        }
    }
}
