using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Cloud
{
    /// <summary>
    /// Registers the settings specific to the cloud connection; the shared settings are added
    /// separately by Switch.Settings.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Adds each setting to the given service and returns that same instance, so the caller can
        /// chain further registrations on it.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting(
                SettingType.PluginSpecificHeader,
                "Plugin Description",
                "Adyen Cloud connects with the Adyen server, you can find connection information on the Adyen portal.",
                DataType.Text,
                value => { return false; }, //not editable
                true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.ReleaseDate,
                "Release date",
                new DateTime(2018, 11, 19),
                DataType.DateTime,
                value => SettingsService.ValidateDate(value),
                true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.AdyenModificationEndpoint,
                "Modification endpoint",
                "https://pal-test.adyen.com",
                DataType.Text,
                value => SettingsService.ValidatePath(value),
                true, false, false));
            
            // The validator always returns true, so any value, including an empty one, passes
            // here. Completeness is checked only in SettingValidationService.ValidateSettings.
            settingsService.AddSetting(new Setting(
                SettingType.AdyenEndpointPrefix,
                "Live endpoint URL prefix (Only used when environment is LIVE)",
                "1234567890-MelriVik",
                DataType.Text,
                value => { return true;},
                true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.AdyenTerminalRequestEndpoint,
                "Terminal API endpoint",
                "https://terminal-api-test.adyen.com/sync",
                DataType.Text,
                value => SettingsService.ValidatePath(value),
                false, false, false));

            // The default text is not empty, so ValidateAPIKey accepts it. Only an explicitly
            // cleared value is rejected.
            settingsService.AddSetting(new Setting(
                SettingType.AdyenXAPIKey,
                "API Key for cloud connection",
                "Insert API Key here",
                DataType.Text,
                ValidateAPIKey,
                false, true, false));

            return settingsService;
        }

        private static bool ValidateAPIKey(object value)
        {
            // Calling ToString on a null value throws NullReferenceException instead of
            // EAException.
            if (value.ToString().Length == 0)
            {
                throw new EAException(EAException.EAErrorCode.InvalidSetting, "API Key must be set.");
            }

            return true;
        }
    }
}
