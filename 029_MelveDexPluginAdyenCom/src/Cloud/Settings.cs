/*
 * Adds the cloud plugin's own settings to the settings service it is given and returns that same
 * instance, so the caller can go on registering more settings on it. Each entry pairs a setting
 * type with a label, a default value, a data type and a validation delegate. The three trailing
 * flags are passed through unchanged.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Cloud
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The validator always returns false, so this entry is a fixed text rather than a
            // value the user can set.
            settingsService.AddSetting(new Setting(
                SettingType.Description,
                "Plugin Description",
                "Adyen Cloud connects with the Adyen server, you can find connection information on the Adyen portal.",
                DataType.String,
                value => { return false; }, //not editable
                true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.Released,
                "Release date",
                new DateTime(2018, 11, 19),
                DataType.Date,
                value => SettingsService.ValidateDate(value),
                true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.HttpEndpoint,
                "Modification endpoint",
                "https://pal-test.adyen.com",
                DataType.String,
                value => SettingsService.ValidatePath(value),
                true, false, false));
            
            // The prefix is accepted without any check here; the DAL applies it only when the
            // environment setting contains live.
            settingsService.AddSetting(new Setting(
                SettingType.URLPrefix,
                "Live endpoint URL prefix (Only used when environment is LIVE)",
                "1234567890-MelriVik",
                DataType.String,
                value => { return true;},
                true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.Endpoint,
                "Terminal API endpoint",
                "https://terminal-api-test.adyen.com/sync",
                DataType.String,
                value => SettingsService.ValidatePath(value),
                false, false, false));

            // The default text is not empty, so it passes ValidateAPIKey until someone clears it.
            settingsService.AddSetting(new Setting(
                SettingType.ApiKey,
                "API Key for cloud connection",
                "Insert API Key here",
                DataType.String,
                ValidateAPIKey,
                false, true, false));

            return settingsService;
        }

        private static bool ValidateAPIKey(object value)
        {
            // An empty string fails with a MissingInformation error instead of returning false.
            if (value.ToString().Length == 0)
            {
                throw new EAException(EAException.EAErrorCode.MissingInformation, "API Key must be set.");
            }

            return true;
        }
    }
}
