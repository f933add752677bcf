/*
 * Registers this plugin's settings on the given settings service, each with a key, description,
 * value and data type, and returns that same service. The SDK wrapper reads Connection, IPAddress,
 * MainPort, BaudRate, DisablePrinting and FilePath in its constructor and keeps them in private
 * fields, so a wrapper that is already built keeps the values it read then.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

// ReSharper disable InconsistentNaming

namespace MelveDex.Plugin.Alreza
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Alreza offers TCP and USB connections to the terminal. Configure settings accordingly",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new DateTime(2025, 06, 19),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // No VerifyValue is given here, so any text is stored. The wrapper accepts only TCP or
            // USB, ignoring case, and throws EFTException for anything else.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Connection,
                Description = "Connection to the terminal. TCP or USB",
                Value = "TCP",
                Type = DataType.String,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Read only on the TCP path, where it is sent to the native library with a NUL
            // terminator appended.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.IPAddress,
                Description = "IP Address of the terminal. Only required when using TCP connection",
                Value = "",
                Type = DataType.String,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Shared by both connection types. On TCP it must parse as an integer or the wrapper
            // throws. On USB every non-digit is stripped first, so "COM3" becomes port 3, and a
            // value with no digits makes int.Parse throw.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "TCP port of the terminal or COM name of the terminal.",
                Value = "6100",
                Type = DataType.String,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });
            settingsService.AddSetting(new Setting
            {
                Key =  SettingType.ReceiptLineWidth,
                Description = "Number of characters in the receipt line",
                Value = 40,
                DefaultValue = 40,
                Type = DataType.Int
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout setting in seconds",
                Value = 60,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Read only on the USB path and passed unchanged to the serial calls.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.BaudRate,
                Description = "BAUD Rate of the serial connection to the payment terminal.",
                Value = 9600,
                Type = DataType.Int,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false

            });

            // The wrapper inverts this flag, turning true into 0 and false into 1, and puts that
            // digit into each request string. With the default value, a purchase of "12.5" is sent
            // as "1250;0;<ecr>!".
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.DisablePrinting,
                Description = "Disables printing at the payment terminal",
                Value = true,
                Type = DataType.Bool,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // When this is empty, the wrapper logs to a Logs\MadaLogs folder beside the executing
            // assembly instead, and creates the folder if it is missing.
            settingsService.AddSetting(new Setting(
                SettingType.FilePath,
                "Mada Logs File Path",
                @"C:\MelveDex\alreza\MadaLogs",
                DataType.String,
                SettingsService.ValidateString,
                false,
                false,
                false));



            return settingsService;
        }
    }
}
