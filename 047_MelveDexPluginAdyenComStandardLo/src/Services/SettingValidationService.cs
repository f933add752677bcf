/*
 * Checks that the settings needed for a local terminal connection are present, and tells whether
 * an existing Adyen client configuration still matches them. ValidateSettings throws on the first
 * missing value. SettingsChanged compares the configured environment and endpoint with the ones
 * the current settings produce.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using System;

namespace MelveDex.Plugin.AdyenCom.Standard.Local.Services
{
    internal class SettingValidationService : ISettingValidationService
    {
        private readonly IPluginLogger _pluginLogger;

        public SettingValidationService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public void ValidateSettings(ISettingsService settingsService)
        {
            var identifier = settingsService.GetValueString(SettingType.KeyIdentifier);
            var password = settingsService.GetValueString(SettingType.Password);
            var localConnectionUrl = settingsService.GetValueString(SettingType.IPAddress);            
            var environment = settingsService.GetValueString(SettingType.Environment);

            // Checks run in the order key identifier, password, host, environment, so only the
            // first missing value is reported; the environment case throws without logging.
            if (string.IsNullOrEmpty(identifier))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Identifier is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Identifier is missing, cannot establish connection");
            }

            if (string.IsNullOrEmpty(password))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Password is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Password is missing, cannot establish connection");
            }

            if (string.IsNullOrEmpty(localConnectionUrl))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "IP Address is missing, cannot establish connection");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "IP Address is missing, cannot establish connection");
            }

            if (string.IsNullOrEmpty(environment))
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Environment is missing in settings");
            }
        }

        public bool SettingsChanged(ISettingsService settingsService, Adyen.Config config)
        {
            // A configuration that does not exist yet counts as changed.
            if (config == null)
                return true;

            var environment = settingsService.GetValueString(SettingType.Environment);
            var localConnectionUrl = "https://" + settingsService.GetValueString(SettingType.IPAddress) + ":8443/nexo/";

            // The configured environment name is lowercased and must contain the setting text, and
            // the endpoint must match exactly. For example, Environment.Test gives test, so a
            // setting of test with a matching endpoint returns false, meaning unchanged.
            return !(config.Environment.ToString().ToLower().Contains(environment) &&
                    config.LocalTerminalApiEndpoint == localConnectionUrl);
        }
    }
}
