/*
 * Registers the plugin's settings with the given settings service and returns that same service.
 * Each setting pairs a key, a label, a default value, a data type and a validation delegate, and
 * one private validator limits the receipt language to two codes.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// Helper class for holding and structuring settings used for this plugin.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Creates all settings as a static instance of the settings service
        /// </summary>
        /// <param name="settingsService">
        /// SettingsService the data will be added to
        /// </param>
        /// <returns>
        /// The instance of the settings service
        /// </returns>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The validation delegate returns false for any value passed to it.
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description",
                "GlobalPayments is connected with a TCP/IP connection that uses IP and port of the device." +
                "The Terminal is the server and MelveDex is the client in the TCP/IP communication",
                DataType.String, (value) => false, true, false, true)
                );

            settingsService.AddSetting(new Setting(SettingType.Released, "Release date",
             new DateTime(2019, 5, 28), DataType.Date, SettingsService.ValidateDate, true, false, true)
             );

            // The default is the loopback address, so the terminal is expected on the same machine
            // until this setting is changed.
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP address of the terminal",
             "127.0.0.1", DataType.String, SettingsService.ValidateIP, true, false, false)
             );

            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main port for communication",
             8080, DataType.Int, SettingsService.ValidatePort, true, false, false))
                ;

            // Any value passes validation; the EFT operations read this flag before building a
            // request and only log a warning if the read fails.
            settingsService.AddSetting(new Setting(SettingType.UseUniquePOSID, "Use Unique Id for transaction requests",
             false, DataType.Bool, (value) => true, false, false, false)
            );

            settingsService.AddSetting(new Setting { Key = SettingType.ReceiptLineWidth, Description = "Receipt line width", DefaultValue = 40, Type = DataType.Int, VerifyValue = SettingsService.ValidateInt, Required = true, SensitiveData = false, IsReadOnly = false });

            // Validated by ValidateReceiptLanguage below rather than by a shared SettingsService
            // check.
            settingsService.AddSetting(new Setting { Key = SettingType.Language, Description = "Merchant receipt language (English=\"EN\", French=\"FR\")", DefaultValue = "EN", Type = DataType.String, VerifyValue = ValidateReceiptLanguage, Required = true, SensitiveData = false, IsReadOnly = false });

            return settingsService;
        }

        private static bool ValidateReceiptLanguage(object value)
        {
            // Null is rejected first because the comparison below calls ToString on the value.
            if (value == null) return false;
            // Upper-casing makes the check case-insensitive, so "en" and "Fr" pass while "DE"
            // fails.
            return value.ToString().ToUpper() == "EN" || value.ToString().ToUpper() == "FR";
        }
    }
}
