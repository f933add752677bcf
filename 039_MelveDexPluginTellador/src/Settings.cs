using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Tellador
{
    static class Settings
    {

        /// <summary>
        ///  Creates plugin specific settings.
        /// 
        /// NOTE: ONLY USE DATATYPE CURRENTLY SUPPORTED AT UI
        /// 
        /// NOTE: Note all settings are here - USB devices e.g. is created in the app with another method (CreateVendorDeviceSetting). Also some setting types are internal.
        /// </summary>
        /// <param name="settingsService">Used to read settings, but also to add plugin specific settings.</param>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
             //Info setting
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

             // The release date defaults to DateTime.MinValue and is read-only.
             settingsService.AddSetting(new Setting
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

            // Connection setting
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in sec  *Note: Payment can still be successful on terminal if timeout occurs*",
                DefaultValue = 180,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true
            });

            // Username and password are only checked as strings. The defaults are placeholder
            // values.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.UserName,
                Description = "Username",
                DefaultValue = "username",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString, 
                Required = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Password,
                Description = "Password",
                DefaultValue = "password",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true
            });

             // Receipt line width defaults to 40, and the ResponseHandler reads it for every
             // receipt it builds.
             settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt Width",
                Value = 40,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateReceiptLineWidth,     
                Required = true
            });

             // Terminal auto-print is off by default.
             settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptAutoPrint,
                Description = "Receipt Auto Print on Terminal",
                Value = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true
            });

             // Serial port of the terminal, e.g. COM5 or /dev/ttyUSB0. Empty keeps the SDK's own
             // search by USB hardware id, which works on Windows only.
             settingsService.AddSetting(new Setting
            {
                Key = SettingType.Connection,
                Description = "Serial port (empty: find the terminal by its USB id)",
                DefaultValue = "",
                Type = DataType.String,
                VerifyValue = value => true,
                Required = false
            });
  

            return settingsService;
        }
    }
} 
