/*
 * Registers the plugin's settings on the supplied settings service and returns that same instance.
 * These settings include the terminal's address and port, timeout, merchant number, and the
 * printer and surcharge flags. EFT and PrinterService read them later through
 * eam.GetSettingsService().
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.EFTPosNZ
{
    internal static class Settings
    {   
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only description whose VerifyValue always returns false.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "EFT Pos NZ stationary can connect through a TCP/IP connection.",
                Type = DataType.String,
                VerifyValue = value =>
                {
                    return false;
                },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2021, 8, 23), DataType.Date, SettingsService.ValidateDate, true, false, true));

            //EFT Pos Setup
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "10.160.244.144", DataType.String, SettingsService.ValidateIP, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Port Number", 4444, DataType.Int, SettingsService.ValidatePort, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout in seconds", 90, DataType.Int, SettingsService.ValidateTimeout, true, false, false));
            // The merchant number is checked by ValidateMerchantID below, so only the integers 1
            // to 8 are allowed.
            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Merchant Number (1-8)", 1, DataType.Int, ValidateMerchantID, true, false, false));
            // The default of true makes EFT.IsReceiptInResponse false.
            settingsService.AddSetting(new Setting(SettingType.PrinterOnTerminal, "Print on terminal", true, DataType.Bool, SettingsService.ValidateBool, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.EnableSurcharge, "Surcharge enabled", false, DataType.Bool, SettingsService.ValidateBool, true, false, false));

            return settingsService;
        }

        /// <summary>
        /// Validates if the value is int and between 1 and 8.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True if correct</returns>
        private static bool ValidateMerchantID(object id)
        {
            int result;
            return int.TryParse(id.ToString(), out result) && result >= 1 && result <= 8;
        }
    }
}
