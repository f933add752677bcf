using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    /// <summary>
    /// Declares the settings the plugin registers with the host.
    /// </summary>
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // VerifyValue always returns false, which matches the value being read-only.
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

            // The release date is a read-only placeholder of DateTime.MinValue.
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

            // The only editable setting; its default points at the interop library path.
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

            return settingsService;
        }
    }
}
