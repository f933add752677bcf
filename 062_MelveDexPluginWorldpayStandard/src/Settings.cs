/*
 * Registers the plugin's default settings on a settings service supplied by the caller and returns
 * that same service, so the call can be chained. Each entry pairs a setting key with a
 * description, a default value, a data type and a validation delegate. The entries are a text
 * description, a release date, three integer ports for the main, intra-message and receipt
 * channels, a timeout in seconds, and a voice-authentication switch. The last entry uses an object
 * initializer with named properties instead of the positional constructor.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Worldpay.Standard
{
    internal static class Settings
    {
        /// <summary>
        /// Adds seven settings in a fixed order and makes no other change to the service, so the
        /// caller's instance is the result.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            //setup default values
            settingsService.AddSetting(new Setting(
                SettingType.Description,
                "Plugin Description",
                "Worldpay uses a local setup that uses IP address and port to communicate to the payment terminal with an integrated payment client that is setup on " +
                "the C drive in a folder under the name YESEFT.",
                DataType.String,
                value => false,
                true,
                false,
                true));

            settingsService.AddSetting(new Setting(
                SettingType.Released,
                "Release date",
                new DateTime(2019, 10, 16),
                DataType.Date,
                SettingsService.ValidateDate,
                true,
                false,
                true));

            // The main, message and receipt ports default to 10000, 8000 and 20000, and each is
            // checked by SettingsService.ValidatePort.
            settingsService.AddSetting(new Setting(
                SettingType.MainPort,
                "Main port for communication",
                10000,
                DataType.Int,
                SettingsService.ValidatePort,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.MessagePort,
                "IntraMessage port for communication",
                8000,
                DataType.Int,
                SettingsService.ValidatePort,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.SecondaryPort,
                "Receipt port for communication",
                20000,
                DataType.Int,
                SettingsService.ValidatePort,
                true,
                false,
                false));

            // The value is in seconds, so the default of 60 is one minute. It only goes through
            // ValidateInt, not a range check.
            settingsService.AddSetting(new Setting(
                SettingType.TimeoutValue,
                "Timeout in seconds",
                60,
                DataType.Int,
                SettingsService.ValidateInt,
                true,
                false,
                false));

            // The verification delegate returns true for every value, so any Bool passes. The
            // default of true leaves voice authentications enabled.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.EnableVoiceAuthentication,
                Description = "Enable voice authentications. If set to false, all voice authentications will be automatically declined.",
                DefaultValue = true,
                Type = DataType.Bool,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            return settingsService;
        }
    }
}
