/*
 * Checks that the required cloud connection settings are filled in, and tells the DAL when its
 * client Config no longer matches the stored settings. ValidateSettings and SettingsChanged are
 * independent and keep no state beyond the logger.
 */
using Adyen;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;

namespace MelveDex.Plugin.AdyenCom.Standard.Cloud.Services
{
    internal class SettingValidationService : ISettingValidationService
    {
        private readonly IPluginLogger _pluginLogger;

        public SettingValidationService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first null or empty value, which is logged
        /// and thrown as MissingInformation. The API key is checked first and the URL prefix last.
        /// </summary>
        public void ValidateSettings(ISettingsService settingsService)
        {
            string modificationEndpoint = settingsService.GetValueString(SettingType.HttpEndpoint);
            string cloudEndpoint = settingsService.GetValueString(SettingType.Endpoint);
            var cloudApiKey = settingsService.GetValueString(SettingType.ApiKey);
            var merchantAccount = settingsService.GetValueString(SettingType.MerchantID);
            var urlPrefix = settingsService.GetValueString(SettingType.URLPrefix);
            if (string.IsNullOrEmpty(cloudApiKey))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"API key is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .MissingInformation, "API key is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(modificationEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Modification endpoint value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .MissingInformation, "Modification endpoint value is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(merchantAccount))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Merchant ID is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .MissingInformation, "Merchant ID is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(cloudEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Terminal API endpoint value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .MissingInformation, "Terminal API endpoint value is missing, cannot establish connection");
            }
            // The URL prefix is required here even though the DAL uses it only for the live
            // environment.
            if (string.IsNullOrEmpty(urlPrefix))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"URLPrefix value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .MissingInformation, "URLPrefix value is missing, cannot establish connection");
            }
        }
        
        public bool SettingsChanged(ISettingsService settingsService, Config config)
        {
            // A null Config means no client has been built yet, so it counts as changed and
            // triggers a rebuild.
            if (config == null)
            {
                return true;
            }
            
            // Only the endpoint, API key and environment are compared, so a change to the
            // modification endpoint, timeout or URL prefix alone does not report a change.
            string terminalCloudEndpoint = settingsService.GetValueString(SettingType.Endpoint);
            string xApiKey = settingsService.GetValueString(SettingType.ApiKey);
            string environment = settingsService.GetValueString(SettingType.Environment);

            // Only the Config side is lowercased. Environment.Live gives "live", so a setting of
            // "live" matches, while "LIVE" is reported as changed on every call.
            return config.CloudApiEndPoint != terminalCloudEndpoint ||
                   config.XApiKey != xApiKey ||
                   config.Environment.ToString().ToLower().Contains(environment) == false;
        }
    }
}
