/*
 * Shared base for the request types. Each subclass sets its HTTP method and path, while this
 * constructor builds the endpoint root from settings.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using RestSharp;

namespace MelveDex.Plugin.Telsarel.Standard.Requests
{
    class BaseRequest
    {
        public string EndPoint { get; set; }
        public Method Method { get; set; }
        public string URL { get; set; }
        
        public BaseRequest(ISettingsService ss)
        {
            int port = ss.GetValueInt(SettingType.MainPort);
            string ip = ss.GetValueString(SettingType.IPAddress);
            string scheme = ss.GetValueBool(SettingType.UseEncryption) ? "https" : "http";
            EndPoint = $"{scheme}://{ip}:{port}/api/rest/v1";
        }
    }
}
