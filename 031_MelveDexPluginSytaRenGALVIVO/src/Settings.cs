/*
 * Registers the plugin's configuration entries into the settings service it is given and hands
 * that same service back. The entries fall into read-only metadata (description, release date),
 * terminal connection values (serial number, IP address, password, API port) and behaviour values
 * (timeout, printing switch, receipt width). Each entry pairs a key, a default value, a data type
 * and a validator taken from SettingsService, except the description, whose validator is an inline
 * lambda. EFTService later reads the password by key when it refetches the last transaction's
 * result.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;
using System;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    /// <summary>
    /// Holds no state; each call builds fresh Setting objects.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Create settings required by plug-in. If the setting has a Value and a VerfiyValue function,
        /// the setting will automatically be verified and will throw an Exception with information of wrong value.
        /// </summary>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Only entry whose validator is an inline lambda instead of a SettingsService method;
            // it is marked read-only.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.Description,
                                           Description = "Plugin Description",
                                           Value = "[DESCRIPTION OF PLUGIN]",
                                           Type = DataType.String,
                                           VerifyValue = (value) =>
                                           {
                                               return false;
                                           },
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = true
                                       });

            // Marked read-only and typed Date; its default is DateTime.MinValue, the smallest
            // DateTime.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.Released,
                                           Description = "Release date",
                                           Value = DateTime.MinValue,
                                           Type = DataType.Date,
                                           VerifyValue = SettingsService.ValidateDate,
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = true
                                       });
            // Editable and required, starting from an empty string and checked with
            // ValidateString.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.SerialNumber,
                                           Description = "Serial number of the terminal",
                                           Value = "",
                                           Type = DataType.String,
                                           VerifyValue = SettingsService.ValidateString,
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = false
                                       });

            // Editable and required, checked with ValidateIP rather than the plain string check
            // used for the serial number.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.IPAddress,
                                           Description = "IP address of terminal",
                                           Value = "",
                                           Type = DataType.String,
                                           VerifyValue = SettingsService.ValidateIP,
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = false
                                       });

            // Bool switch that starts at false and is checked with ValidateBool.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.DisablePrinting,
                                           Description = "Disable printing",
                                           Value = false,
                                           Type = DataType.Bool,
                                           VerifyValue = SettingsService.ValidateBool,
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = false
                                       });

            // EFTService.GetLastTransactionAsync reads this value by SettingType.Password and
            // passes it where the other flows pass the request's SecureString, when it builds the
            // result request for the stored last transaction id.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.Password,
                                           Description = "Password of the terminal",
                                           Value = "",
                                           Type = DataType.String,
                                           VerifyValue = SettingsService.ValidateString,
                                           Required = true,
                                           SensitiveData = false,
                                           IsReadOnly = false
                                       });
            // Only entry that leaves Required unset, and it also leaves SensitiveData and
            // IsReadOnly unset, so all three take whatever defaults Setting declares; the value
            // 120 is in seconds per its description.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.TimeoutValue,
                                           Description = "Timeout in seconds",
                                           Value = 120,
                                           Type = DataType.Int,
                                           VerifyValue = SettingsService.ValidateTimeout,
                                       });
            // Required, with a default of 40 checked by ValidateReceiptLineWidth; SensitiveData
            // and IsReadOnly are left to Setting's defaults, as in the port entry below.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.ReceiptLineWidth,
                                           Description = "Receipt Width",
                                           Value = 40,
                                           Type = DataType.Int,
                                           VerifyValue = SettingsService.ValidateReceiptLineWidth,
                                           Required = true
                                       });
            // The terminal's API port, fixed at 33350 on the terminal; a setting so a run can point elsewhere.
            settingsService.AddSetting(new Setting()
                                       {
                                           Key = SettingType.MainPort,
                                           Description = "Port of the terminal's API",
                                           Value = 33350,
                                           Type = DataType.Int,
                                           VerifyValue = SettingsService.ValidatePort,
                                           Required = true
                                       });
            // Returns the same instance that was passed in, after the AddSetting calls, so the
            // call can be chained.
            return settingsService;
        }
    }
}
