/*
 * Builds the plugin's configuration by adding one Setting per option to the given settings
 * service, each with a label, a default value, a data type and a validator, then hands that same
 * service back to the caller. Most options use shared validators on SettingsService. The clerk id
 * uses the local ValidatePosId, which reports bad input by throwing rather than by returning
 * false.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Telsarel
{
    internal static class Settings
    {
        /// <summary>
        /// Changes and returns the instance that was passed in rather than creating a new service.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Telsarel", DataType.String, x => false, true, false, true));

            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2021, 6, 8), DataType.Date, SettingsService.ValidateDate, true, false, true));

            // The default 12345 passes ValidatePosId: it is nonzero and not above 99999, so it
            // fits the five-digit limit.
            settingsService.AddSetting(new Setting(SettingType.OperatorID, "Clerk ID (Not empty, no longar than 5 digits)", 12345, DataType.Int, ValidatePosId, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP of the UTG service host", "127.0.0.1", DataType.String, SettingsService.ValidateString, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Port of the UTG service", 277, DataType.Int, SettingsService.ValidatePort, true, false, false));
            // The UTG service is reached over https; a run against a local stand-in may turn it off.
            settingsService.AddSetting(new Setting(SettingType.UseEncryption, "Use HTTPS for the UTG service", true, DataType.Bool, SettingsService.ValidateBool, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.ApiToken, "Access Token", "YOUR-ACCESS-TOKEN", DataType.String, SettingsService.ValidateString, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal ID", "MelveDex1", DataType.String, SettingsService.ValidateTerminalId, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.PostalCode, "Merchant postal code", "94719", DataType.String, SettingsService.ValidateString, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.CurrencyCode, "Currency Code (ISO 4217 Standard)", "USD", DataType.String, SettingsService.ValidateCurrencyCode, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Receipt Line Width", 38, DataType.Int, SettingsService.ValidateInt, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout in sec", 120, DataType.Int, SettingsService.ValidateInt, true, false, false));

            return settingsService;
        }

        /// <summary>
        /// Parses the value's string form, so the int 42 and the text "42" both pass. Text such as
        /// "abc", or a number too large for an int such as "99999999999", fails TryParse and raises
        /// ArgumentException. Zero and anything above 99999, for example 100000, also throw. A
        /// value returns true only after it clears all three checks.
        /// </summary>
        private static bool ValidatePosId(object value)
        {
            if (!int.TryParse(value.ToString(), out int posId))
                throw new ArgumentException("Value is not an integer");

            if (posId == 0)
                throw new ArgumentException("Clerk id can't be 0");
            if (posId > 99999)
                throw new ArgumentException("Clerk id can't be more than 99999");

            return true;
        }
    }
}
