/*
 * Builds a service URL by joining the configured host address and a service name.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.MELVITO
{
    internal class RequestUrl
    {
        private readonly string _endpoint;
        private readonly string _serviceName;
        private string _finalURL;

        /// <summary>
        /// Construct Request Url
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="serviceName"></param>
        public RequestUrl(ISettingsService settingsService, string serviceName)
        {
            // The host address is read at construction, so later setting changes do not affect
            // this instance.
            _endpoint = settingsService.GetValueString(SettingType.HostAddress);
            _serviceName = serviceName;
        }

        /// <summary>
        /// Final Url
        /// </summary>
        public string FinalURL
        {
            get
            {
                // The URL is recomputed on every read. An endpoint E and a service "refund" give
                // "E/refund". A trailing slash in E produces a double slash.
                _finalURL = _endpoint + "/" + _serviceName;
                return _finalURL;
            }
        }

        /// <summary>
        /// End Point
        /// </summary>
        public string Endpoint
        {
            get
            {
                return _endpoint;
            }
        }
    }
}
