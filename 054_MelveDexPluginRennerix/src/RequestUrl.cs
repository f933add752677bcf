/*
 * Builds the Rennerix base URLs and resource paths from settings read at construction. Callers
 * pass AuthEndpoint or Endpoint to a RestClient and one of the path properties to a RestRequest,
 * which joins them into one address.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// The RequestUrl class represents the different endpoints of the Rennerix POS Linking API.
    /// </summary>
    internal class RequestUrl
    {
        private readonly string _endpoint;
        private readonly string _terminalGuid;

        private readonly string _authEndpoint;

        private const string LOGIN_URL = "/oauth/v2/device";
        private const string AUTH_URL = "/oauth/v2/oauth-token";
        private const string STORE_URL = "/poslink/v1/stores";
        private const string PURCHASE_URL = "/poslink/v1/payment-requests";
        private const string REFUND_URL = "/poslink/v1/refunds";
        private const string CANCEL_URL = "/poslink/v2/payment-requests";

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestUrl"/> class.
        /// </summary>
        /// <param name="settingsService">The <see cref="ISettingsService"/> to use for retrieving settings.</param>
        public RequestUrl(ISettingsService settingsService)
        {
            // Settings are read once here, so a changed setting only takes effect in a new
            // RequestUrl; RequestHandler builds a new one for each request.
            _endpoint = settingsService.GetValueString(SettingType.Endpoint);
            _authEndpoint = settingsService.GetValueString(SettingType.HttpEndpoint);
            _terminalGuid = settingsService.GetValueString(SettingType.TerminalID);

        }
        public string AuthEndpoint => _authEndpoint;

        public string Endpoint => _endpoint;

        public string Login => FixUrl(LOGIN_URL);

        public string Authentication => FixUrl(AUTH_URL);

        public string StartTransaction => FixUrl(PURCHASE_URL);

        public string CancelTransaction => FixUrl(CANCEL_URL);

        public string RefundTransaction => FixUrl(REFUND_URL);

        public string StoreEndpoint => FixUrl(STORE_URL);

        /// <summary>
        /// Only the API endpoint is checked, even for the login and token paths; for example, an
        /// endpoint ending in "/" turns "/oauth/v2/device" into "oauth/v2/device", so the join has
        /// a single slash.
        /// </summary>
        private string FixUrl(string url) => _endpoint.EndsWith("/") ? url.Remove(0, 1) : url;
    }
}
