using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    /// <summary>
    /// The Settings class handles the change, save and default settings within a plugin and sets the changed and required settings. 
    /// </summary>
    class Settings
    {
        private readonly PluginLogger _pluginLogger;
        public Settings(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The initialize settings method sets the possible default settings.
        /// </summary>
        internal ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // General Settings

            // Description
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.Description, "Plugin Description",
                "GlobalPayments PAX is a service that communicates with the GlobalPayments android app with TCP/IP and uses the IP address and port of the android device", DataType.String,
                (value) => { return false; }, true, false, true));

            // Release date
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.Released, "Release date", new DateTime(2020, 04, 07), DataType.Date, Core.SettingsService.ValidateDate, true, false, true));

            // Setting for IP adress
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.IPAddress, "IP Adress", "192.168.1.108", DataType.String, Core.SettingsService.ValidateIP, true, false, false));

            // Setting for PORT
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.MainPort, "Port Number", 3008, DataType.Int, Core.SettingsService.ValidatePort, true, false, false));

            // Setting for TIMEOUT in seconds
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.TimeoutValue, "Timeout in seconds", 60, DataType.Int, Core.SettingsService.ValidateTimeout, true, false, false));

            // Setting for merchant key
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.MerchantID, "Merchant ID", "<MERCHANT_ID>", DataType.String, ValidateMerchant, true, false, false));

            // Setting for gateway key
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.Secret, "Merchant Secret Key", "<MERCHANT_SECRET_KEY>", DataType.String, ValidateSecretKey, true, true, false));

            // Setting for UNIQUE POSREF ID
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(SettingType.UseUniquePOSID, "Use Unique Id for transaction requests", false, DataType.Bool, value => { return true; }, false, false, false));

            return settingsService;
        }

        /// <summary>
        /// Validates if the merchant key is not empty and throws an exception when it is. 
        /// </summary>
        /// <param name="value">The value that is filled in for merchant key in the Admin Tool. </param>
        /// <returns>Returns true if the value is right according to the conditions.</returns>
        private bool ValidateMerchant(object value)
        {
            // Throws instead of returning false, so an empty value stops the caller with an
            // INVALID_SETTING_VALUE EAException; a null value would fail on ToString first.
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Value must be set");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Merchant ID must be set.");
            }

            return true;
        }

        /// <summary>
        /// Validates if the merchant secret key is not empty and throws an exception when it is. 
        /// </summary>
        /// <param name="value">The value that is filled in for merchant secret key in the Admin Tool. </param>
        /// <returns>Returns true if the value is right according to the conditions.</returns>
        private bool ValidateSecretKey(object value)
        {
            // Same rule as ValidateMerchant: an empty secret key throws rather than returning
            // false.
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Value must be set");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Merchant secret key must be set.");
            }

            return true;
        }
    }
}
