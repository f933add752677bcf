/*
 * Builds the terminal service URLs from three settings read once at construction: the API
 * endpoint, the authentication endpoint and the terminal id. Every accessor first checks that all
 * three are non-empty, then returns a relative path, trimmed by FixUrl, to be joined to an
 * endpoint.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    internal class RequestUrl
    {
        private readonly string endpoint;
        private readonly string terminalGuid;
        private readonly string loginUrl = "/api/login";
        private readonly string refreshUrl = "/api/jwt/refresh";
        private readonly string authEndpoint;

        const string TERMINALS      = "terminals";
        const string TRANSACTIONS   = "transactions";
        const string STATE          = "state";
 
        /// <summary>
        /// Settings are copied here, and RequestHandler builds a new instance for each call, so
        /// each call sees the current settings.
        /// </summary>
        public RequestUrl(MelveDex.Domain.ISettingsService settingsService)
        {
            this.endpoint = settingsService.GetValueString(SettingType.Endpoint);
            this.authEndpoint = settingsService.GetValueString(SettingType.HttpEndpoint);
            this.terminalGuid = settingsService.GetValueString(SettingType.TerminalID);
        }

        public string AuthEndpoint
        {
            get {
                CheckSettings();
                return authEndpoint;
            }
        }

        public string Endpoint
        {
            get {
                CheckSettings();
                return endpoint;
            }
        }

        /// <summary>
        /// Even these authentication paths need the terminal id and the API endpoint to be set,
        /// because CheckSettings tests all three values.
        /// </summary>
        public string Login
        {
            get
            {
                CheckSettings();
                return FixUrl(loginUrl);
            }
        }

        public string RefreshToken
        {
            get
            {
                CheckSettings();
                return FixUrl(refreshUrl);
            }
        }
        
        public string StartTransaction
        {
            get
            {
                CheckSettings();
                var url = $"/{TERMINALS}/{terminalGuid}/{TRANSACTIONS}";
                return FixUrl(url);
            }
        }

        public string TransactionState(int transactionId)
        {
            CheckSettings();
            var url = $"/{TERMINALS}/{terminalGuid}/{TRANSACTIONS}/{transactionId}/{STATE}";
            return FixUrl(url);
        }

        public string Reverse(int transactionId, string state) 
        {
            CheckSettings();
            // The state value is placed in the query string without escaping, so callers pass a
            // plain word such as Reversing.
            var url = $"/{TERMINALS}/{terminalGuid}/{TRANSACTIONS}/{transactionId}/{STATE}?{STATE}={state}";
            return FixUrl(url);
        }

        public string TransactionDetails(int transactionId)
        {
            CheckSettings();
            var url = $"/{TERMINALS}/{terminalGuid}/{TRANSACTIONS}/{transactionId}";
            return FixUrl(url);
        }

        /// <summary>
        /// The order of the checks decides which message appears when more than one setting is
        /// empty.
        /// </summary>
        private void CheckSettings()
        {
            if (string.IsNullOrEmpty(endpoint))
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation,
                    "API endpoint is empty, please check settings");
            }

            if (string.IsNullOrEmpty(terminalGuid))
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation,
                    "ApplicationID is empty, please check settings");
            }

            if (string.IsNullOrEmpty(authEndpoint)) 
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation,
                    "Authenticating endpoint is empty, please check settings");
            }
        }

        private string FixUrl(string url)
        {
            return endpoint.EndsWith("/") ? url.Remove(0, 1) : url;
        }
    }
}
