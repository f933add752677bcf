/*
 * Registers two fixed settings on the given service, a description and a release date, each
 * required, read-only and not sensitive. It returns the same instance so EAManagement can build
 * and assign it in one expression.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using System;

    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using MelveDex.Core;

    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description's VerifyValue returns false for any value passed to it.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = @"[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = new Func<object, bool>(value => false),
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = new Func<object, bool>(SettingsService.ValidateDate),
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            return settingsService;
        }
    }
}
