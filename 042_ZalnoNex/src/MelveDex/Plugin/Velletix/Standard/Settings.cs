/*
 * Adds nine connection and plugin settings to the given settings service and returns that same
 * service. Each setting carries a key, description, default value, data type, a validator delegate
 * and required, sensitive and read-only flags. The Description setting documents a TCP/IP
 * connection, and the IP address and port settings hold its endpoint.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// Information about available settings.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Create/recreate connection settings.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        /// <returns>The settings service.</returns>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // A read-only, informational entry. Its validator returns false for any input, so the
            // default text is the only value it carries.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                DefaultValue =
                    "Velletix communicates through a TCP/IP connection that uses IP and port of the device.",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });
            // The only entry built with the positional constructor. The three trailing booleans
            // have no names here, so check the Setting constructor's parameter order before
            // changing them.
            settingsService.AddSetting(new Setting(
                SettingType.Released,
                "Release date",
                new DateTime(2020, 12, 14),
                DataType.Date,
                SettingsService.ValidateDate,
                true,
                false,
                true));
            // The default is the IPv4 loopback address, and SettingsService.ValidateIP checks
            // edits. This setting and MainPort together give the device endpoint.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.IPAddress,
                Description = "IP address of device",
                DefaultValue = "127.0.0.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Stored as DataType.Int and checked with SettingsService.ValidateInt.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.DepartmentId,
                Description = "Department ID",
                DefaultValue = 117963,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // The validator accepts any value, so no format is enforced on the user ID.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.UserName,
                Description = "User ID",
                DefaultValue = "1234",
                Type = DataType.String,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Also unvalidated, but it is the only entry here with SensitiveData set to true.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Password,
                Description = "Password",
                DefaultValue = "1234",
                Type = DataType.String,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false,
            });
            // The integer width, default 30, that receipt lines use. It is checked only by
            // SettingsService.ValidateInt.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
                DefaultValue = 30,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // The default is 8001, and SettingsService.ValidatePort checks edits rather than the
            // generic integer validator.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "Port number",
                DefaultValue = 8001,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // The default is false, and the validator accepts any input.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.EnableVoiceAuthentication,
                Description = "Enable voice authentications. If set to false, all voice authentications will be automatically declined.",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Returns the instance that was passed in, with the settings added, rather than a new
            // service.
            return settingsService;
        }
    }
}
