/*
 * Registers the plugin's settings on the given settings service and returns that same service.
 * Each setting has a key, description, default, data type, validator, and required, sensitive and
 * read-only flags. The description and release date are read-only. The interop DLL path, the
 * terminal and listener endpoints, the reversal timeout and the last-transaction wait are
 * editable.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // A fixed, read-only text naming the plugin.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Argentea plugin",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The release date defaults to DateTime.MinValue as a Date setting, is checked by
            // SettingsService.ValidateDate and cannot be edited.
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

            // An editable path to the interop library, checked with ValidateString like the other
            // text settings.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.FilePath,
                Description = "Dll default path",
                Value = "C:\\EPP2\\Interop.PAGAMENTOLib.dll",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The terminal address, the status listener, the reversal timeout and the wait before
            // reading the last transaction, which RequestHandler and EFT read.
            settingsService.AddSetting(new Setting() { Key = SettingType.IPAddress, Description = "Terminal IP address", Value = "127.0.0.1", Type = DataType.String, VerifyValue = SettingsService.ValidateString, Required = true, SensitiveData = false, IsReadOnly = false });
            // Ports are Int settings checked with ValidateInt; the terminal and the status
            // listener each have their own address and port.
            settingsService.AddSetting(new Setting() { Key = SettingType.MainPort, Description = "Terminal port", Value = 9999, Type = DataType.Int, VerifyValue = SettingsService.ValidateInt, Required = true, SensitiveData = false, IsReadOnly = false });
            settingsService.AddSetting(new Setting() { Key = SettingType.AdditionalIpAddress, Description = "Status listener IP address", Value = "127.0.0.1", Type = DataType.String, VerifyValue = SettingsService.ValidateString, Required = true, SensitiveData = false, IsReadOnly = false });
            settingsService.AddSetting(new Setting() { Key = SettingType.MessagePort, Description = "Status listener port", Value = 9998, Type = DataType.Int, VerifyValue = SettingsService.ValidateInt, Required = true, SensitiveData = false, IsReadOnly = false });
            // Both timing values are whole seconds according to their descriptions: the reversal
            // timeout defaults to 60 and the wait to 0.
            settingsService.AddSetting(new Setting() { Key = SettingType.TimeoutValue, Description = "Reversal timeout (s)", Value = 60, Type = DataType.Int, VerifyValue = SettingsService.ValidateInt, Required = true, SensitiveData = false, IsReadOnly = false });
            settingsService.AddSetting(new Setting() { Key = SettingType.DelayValue, Description = "Wait before reading the last transaction (s)", Value = 0, Type = DataType.Int, VerifyValue = SettingsService.ValidateInt, Required = true, SensitiveData = false, IsReadOnly = false });

            // The same instance comes back, so the caller can use it directly after registration.
            return settingsService;
        }
    }
}
