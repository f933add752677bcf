/*
 * Sends a prepared RestSharp request to the terminal over HTTPS and returns the raw response;
 * callers build the request and interpret its status code.
 */
using MelveDex.Domain;
using Newtonsoft.Json;
using System;
using System.Net.Security;
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard.Com
{
    internal class DAL
    {
        public async Task<IRestResponse> Send(ISettingsService settingsService, IRestRequest request)
        {
            var connection = new RestClient("https://"
                + settingsService.GetValueString(SettingType.IPAddress)
                + ":"
                + settingsService.GetValueInt(SettingType.MainPort).ToString());

            connection.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;

            return await connection.ExecuteAsync(request);
        }
    }
}
