/*
 * Registers the plugin's configuration entries with the host's settings service and returns that
 * same service. Each entry fixes a key, description, default value, data type, validator, and the
 * Required, SensitiveData and IsReadOnly flags. An entry whose VerifyValue lambda returns false
 * rejects every value it is given, so only its default is ever accepted.
 */
using System;
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.MELVITO
{
    // Creation of configuration options

    static class Settings
    {
        /// <summary>
        /// Mutates the passed-in service rather than building a new one. Calling it twice submits
        /// each entry to AddSetting a second time, and AddSetting decides what happens then.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description is fixed text: it is read-only, and its validator rejects any value.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.Description,
                Description = "Plugin Description",
                Value = "Connect to Spice Services",
                Type = Domain.ExternalAccessoryManagement.DataType.String,
                VerifyValue = (value) => false, // Is not allowed to set
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            
            // The release entry is a read-only date, starts at DateTime.MinValue and is checked by
            // ValidateDate.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.Released,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = Domain.ExternalAccessoryManagement.DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.Company,
                Description = "Business or Company Name",
                Value = "MelriVik",
                Type = Domain.ExternalAccessoryManagement.DataType.String,
                VerifyValue = (value) => false, // Is not allowed to set
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The content type for request headers is read-only, and its validator rejects any new
            // value.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.ContentType,
                Description = "The content type of request header",
                Value = "application/json",
                Type = Domain.ExternalAccessoryManagement.DataType.String,
                VerifyValue = (value) => false, // Is not allowed to set
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The endpoint that requests are sent to is editable, and any new value is checked by
            // ValidatePath.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.HostAddress,
                Description = "API Endpoint",
                Value = "http://localhost:8282/v1",
                Type = Domain.ExternalAccessoryManagement.DataType.String,
                VerifyValue = SettingsService.ValidatePath,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Built with the positional constructor instead of an initializer. The three trailing
            // false arguments fill the constructor's boolean parameters in that constructor's own
            // order, so check that order before changing one; the default is 90 seconds.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting(
                Domain.ExternalAccessoryManagement.SettingType.TimeoutValue,
                "Timeout in seconds",
                90,
                Domain.ExternalAccessoryManagement.DataType.Int,
                SettingsService.ValidateTimeout,
                false,
                false,
                false));

            // The receipt line width defaults to 40, is editable, and any new value is checked by
            // ValidateReceiptLineWidth.
            settingsService.AddSetting(new Domain.ExternalAccessoryManagement.Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
                Value = 40,
                Type = Domain.ExternalAccessoryManagement.DataType.Int,
                VerifyValue = SettingsService.ValidateReceiptLineWidth,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Returns the same instance that was passed in, now holding all seven entries.
            return settingsService;
        }        
    }
}
