/*
 * Registers the plugin's thirteen settings with the host's settings service in one pass, each with
 * its key, description, default value, data type, validator, and required, sensitive and read-only
 * flags. Every default is a literal except the file path, which is built from the system temporary
 * folder when this runs, so it differs between machines and users. CreateSettings has to run
 * before the DAL or RequestHandler read any of these keys. Only the password is marked sensitive.
 * The password and auto-approve entries are the only ones not required, and the empty password
 * default passes its validator because only a null value fails there.
 */
using System;
using System.IO;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    // Creation of configuration options

    static class Settings
    {
        /// <summary>
        /// Registers every setting the DAL and RequestHandler read, with its default value and its
        /// validator. The same service is returned so calls can be chained.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only, and its validator returns false for every value, so this text stays at
            // its default; the other read-only entries below keep ordinary string validators
            // instead.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "The terminal connects to the VIM on the listening port",
                Type = DataType.String,
                VerifyValue = (value) => false, // Is not allowed to set
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The VIM log goes to a folder named after the listening port inside this one.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.FilePath,
                Description = "Download files location",
                Value = Path.Combine(Path.GetTempPath(), "MelveDex.Plugin.Ixdara.Nordic.Standard"),
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The port the VIM listens on for the terminal to connect in.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "Terminal listening port",
                Value = 9600,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Defaults to a single terminal and is checked with the plain integer validator, not
            // the port or timeout validators used by its neighbours.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MaxNumberOfConnectedTerminals,
                Description = "Maximum number of connected terminals",
                Value = 1,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // How long, in seconds, the VIM waits for the terminal to connect.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Connection timeout in seconds",
                Value = 30,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The ECR id the till logs in with.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.POSId,
                Description = "ECR id used to log in",
                Value = "1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The ECR id sent with every transaction, report and abort.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "ECR id used for transactions",
                Value = "1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The serial number is the only one of the four ECR identity entries (serial number,
            // version, name, manufacturer) that is not marked read-only.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SerialNumber,
                Description = "ECR serial number",
                Value = "1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Marked read-only, yet given ValidateString, unlike the Description entry, whose
            // validator rejects every value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareVersion,
                Description = "ECR software version",
                Value = "1.0",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // A fixed, read-only software name, checked like any other string.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareName,
                Description = "ECR software name",
                Value = "MelveDex",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // A read-only manufacturer text, set up the same way as the version and name above.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareManufacturer,
                Description = "ECR software manufacturer",
                Value = "MelriVik",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The merchant password the terminal asks for on refunds and reversals.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Password,
                Description = "Merchant password",
                Value = string.Empty,
                Type = DataType.String,
                VerifyValue = (value) => value?.ToString() != null,
                Required = false,
                SensitiveData = true,
                IsReadOnly = false
            });

            // When on, a signature asked for during a purchase is confirmed straight away.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.AutoApproveSignature,
                Description = "Confirm signatures automatically",
                Value = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // All thirteen AddSetting calls have run by this point, so the returned instance holds
            // every key listed above.
            return settingsService;
        }
    }
}
