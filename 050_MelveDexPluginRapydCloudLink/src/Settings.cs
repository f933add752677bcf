/*
 * Registers this plugin's configuration entries on the supplied settings service and hands the
 * same service back. Each entry pairs a key with a default value, data type, validator and flags
 * for required, sensitive and read-only. The description and release entries are read-only
 * information. The endpoint, API key, timeout, polling delay, terminal serial number and language
 * can be edited, and only the API key is flagged as sensitive. The API key, serial number and
 * language validators accept any value, while the polling delay is checked with the same validator
 * as the timeout.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RapydCloudLink.Services;

namespace MelveDex.Plugin.RapydCloudLink;

/// <summary>
/// Has no state of its own; everything is written into the service passed to CreateSettings.
/// </summary>
internal static class Settings
{
    /// <summary>
    /// Mutates the given instance and returns that same instance, so a call can be chained or its
    /// result ignored.
    /// </summary>
    internal static ISettingsService CreateSettings(ISettingsService settingsService)
    {
        // Plugin Description - SettingType.PluginDescription
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.Description,
            Description = "Plugin Description",
            Value = "Cloud based implementation of Rapyd. In case of inconsistent errors when starting transactions, try adjusting Polling frequency to 2000 or 3000 (default is 1000)",
            Type = DataType.String,
            VerifyValue = value => false,
            Required = true,
            SensitiveData = false,
            IsReadOnly = true
        });
        
        // Release Date - SettingType.ReleaseDate
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.Released,
            Description = "Release date",
            Value = new DateTime(2024, 11, 1),
            Type = DataType.Date,
            VerifyValue = SettingsService.ValidateDate,
            Required = true,
            SensitiveData = false,
            IsReadOnly = true
        });
        
        // API Endpoint - SettingType.CloudLinkApiEndpoint
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.Endpoint,
            Description = "Rapyd Cloudlink API endpoint",
            Value = "https://cloudlink.uat.dalmero.com/CloudLinkApi/",
            Type = DataType.String,
            VerifyValue = SettingsService.ValidatePath,
            Required = true,
            SensitiveData = false,
            IsReadOnly = false
        });
        
        // API Key - SettingType.CloudLinkApiKey
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.ApiKey,
            Description = "Rapyd Cloud Link API Key",
            Value = "**********",
            Type = DataType.String,
            VerifyValue = value => { return true;},
            Required = true,
            SensitiveData = true,
            IsReadOnly = false
        });
        
        // Timeout - SettingType.TimeoutSetting
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.TimeoutValue,
            Description = "Timeout value for requests",
            Value = 120,
            Type = DataType.Int,
            VerifyValue = SettingsService.ValidateTimeout,
            Required = true,
            SensitiveData = false,
            IsReadOnly = false
        });
        
        // Polling Frequency - SettingType.PollingFrequency
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.DelayValue,
            Description = "Polling frequency in milliseconds",
            Value = 1000,
            Type = DataType.Int,
            VerifyValue = SettingsService.ValidateTimeout,
            Required = true,
            SensitiveData = false,
            IsReadOnly = false
        });
        
        // Terminal SN - SettingType.TerminalSn
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.SerialNumber,
            Description = "Terminal SN",
            Value = "<terminalSn>",
            Type = DataType.String,
            VerifyValue = value => {return true;},
            Required = true,
            SensitiveData = false, 
            IsReadOnly = false
        });
         
        // Defaults to "en_GB"; the validator accepts any string, so the format is not checked
        // here.
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.Language,
            Description = "Language",
            Value = "en_GB",
            Type = DataType.String,
            VerifyValue = value => {return true;},
            Required = true,
            SensitiveData = false, 
            IsReadOnly = false
        });
        // The return value is the same object that was passed in, not a copy.
        return settingsService;
    }
}
