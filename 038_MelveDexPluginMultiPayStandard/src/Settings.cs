/*
 * Registers the plugin's nine settings, each with a default value, data type, validator and
 * required, sensitive and read-only flags, on the given settings service, then returns that same
 * service.
 */
namespace MelveDex.Plugin.MultiPay.Standard
{
    using System;

    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;

    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only description entry; its verifier returns false for any value given to it.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Version,
                Description = "Plugin Description",
                Value = "Multipay uses TCP/IP connection to communicate with the MultiPay Connect app on the terminal",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Read-only release entry with DateTime.MinValue as its default, checked by the date
            // validator.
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

            // Required, editable IP address checked by the IP validator, paired with the main port
            // below.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.IPAddress,
                Description = "IP Address",
                Value = "192.168.169.87",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Required main port, stored as an int and checked by the port validator.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "Main Port",
                Value = 40001,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Optional listener address; TcpClientService reads only the listener port from the
            // settings, not this key, and parses its own listen address.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.AdditionalIpAddress,
                Description = "ListenerIp",
                Value = "127.0.0.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Optional listener port; TcpClientService reads it with GetValueInt in its
            // constructor and binds its TcpListener to it, so a new value applies only to a
            // service created afterwards.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MessagePort,
                Description = "Listener Port",
                Value = 2570,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Required timeout, given in seconds per its description, checked by the timeout
            // validator.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in seconds",
                Value = 60,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            // Required delay in seconds between getting the last transaction and fetching its
            // receipts; only the generic int validator checks it, so any range limit is up to that
            // validator.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.DelayValue,
                Description = "The delay in seconds between receiving the last transaction and obtaining its receipts",
                Value = 5,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Required path to a DLL, checked only by the string validator; the backslashes are
            // escaped in the C# literal.
            settingsService.AddSetting(new Setting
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

            // Returns the instance that was passed in, now holding all nine settings, so the call
            // can be chained.
            return settingsService;
        }
    }
}
