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
        /// Stops at the first missing value, in this order: API key, modification endpoint,
        /// merchant account, terminal endpoint, URL prefix. The URL prefix is required even when
        /// the environment is test.
        /// </summary>
        public void ValidateSettings(ISettingsService settingsService)
        {
            string modificationEndpoint = settingsService.GetValueString(SettingType.AdyenModificationEndpoint);
            string cloudEndpoint = settingsService.GetValueString(SettingType.AdyenTerminalRequestEndpoint);
            var cloudApiKey = settingsService.GetValueString(SettingType.AdyenXAPIKey);
            var merchantAccount = settingsService.GetValueString(SettingType.MerchantAccount);
            var urlPrefix = settingsService.GetValueString(SettingType.AdyenEndpointPrefix);
            if (string.IsNullOrEmpty(cloudApiKey))
            {
                _pluginLogger.Log(LoggingLevel.Error,"API key is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .InvalidSetting, "API key is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(modificationEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.Error,"Modification endpoint value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .InvalidSetting, "Modification endpoint value is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(merchantAccount))
            {
                _pluginLogger.Log(LoggingLevel.Error,"Merchant ID is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .InvalidSetting, "Merchant ID is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(cloudEndpoint))
            {
                _pluginLogger.Log(LoggingLevel.Error,"Terminal API endpoint value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .InvalidSetting, "Terminal API endpoint value is missing, cannot establish connection");
            }
            if (string.IsNullOrEmpty(urlPrefix))
            {
                _pluginLogger.Log(LoggingLevel.Error,"URLPrefix value is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode
                    .InvalidSetting, "URLPrefix value is missing, cannot establish connection");
            }
        }
        
        /// <summary>
        /// Compares only the terminal endpoint, the API key and the environment. Changes to the
        /// modification endpoint, the prefix or the timeout do not trigger a rebuild here.
        /// </summary>
        public bool SettingsChanged(ISettingsService settingsService, Config config)
        {
            if (config == null)
            {
                return true;
            }
            
            string terminalCloudEndpoint = settingsService.GetValueString(SettingType.AdyenTerminalRequestEndpoint);
            string xApiKey = settingsService.GetValueString(SettingType.AdyenXAPIKey);
            string environment = settingsService.GetValueString(SettingType.Environment);

            // The environment check is case sensitive on the setting side. The enum text is
            // lowercased, so a setting of "Live" never matches and a rebuild happens on every
            // call.
            return config.CloudApiEndPoint != terminalCloudEndpoint ||
                   config.XApiKey != xApiKey ||
                   config.Environment.ToString().ToLower().Contains(environment) == false;
        }
    }
}
