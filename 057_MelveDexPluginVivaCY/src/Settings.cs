/*
 * Registers the plugin's settings on the given settings service and returns that same service. Two
 * read-only entries describe the plugin. The rest hold the terminal address, port, timeout, POS
 * id, operator number and currency, which DAL and RequestHandler read back by key.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.VivaCY
{
    internal static class Settings
    {
        /// <summary>
        /// The description entry is read-only, and its verifier returns false for any value.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // ---- Private Settings ----

            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Viva Wallet CY is connected with a TCP/IP connection that uses IP and port of the device." +
                        "The Terminal is the server and MelveDex is the client in the TCP/IP communication",
                Type = DataType.String,
                VerifyValue = value => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // This entry is read-only, with DateTime.MinValue as its value.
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

            // ----  Settings ----

            settingsService.AddSetting(new Setting(
                key: SettingType.IPAddress,
                description: "IP address of device",
                defaultValue: "127.0.0.1",
                type: DataType.String,
                verifyValue: SettingsService.ValidateIP,
                required: true,
                sensitiveData: false,
                isReadOnly: false));

            // DAL reads this setting and the IP address on every ConnectAsync call.
            settingsService.AddSetting(new Setting(
                key: SettingType.MainPort,
                description: "Main port for communication",
                defaultValue: 4000,
                type: DataType.Int,
                verifyValue: SettingsService.ValidatePort,
                required: true,
                sensitiveData: false,
                isReadOnly: false));


            // DAL reads this setting once, when it constructs its TCP client.
            settingsService.AddSetting(new Setting(
                key: SettingType.TimeoutValue,
                description: "Timeout in seconds",
                defaultValue: 90,
                type: DataType.Int,
                verifyValue: SettingsService.ValidateTimeout,
                required: true,
                sensitiveData: false,
                isReadOnly: false));

            // Sent as the R field of every request. The verifier only requires a non-empty string.
            settingsService.AddSetting(new Setting(
                key: SettingType.POSId,
                description: "The number of the ECR POS",
                defaultValue: "0001",
                type: DataType.String,
                verifyValue: value => { return value.ToString().Length > 0; },
                required: true,
                sensitiveData: false,
                isReadOnly: false));

            // Sent as the H field. Unlike the entries around it, this one sets DefaultValue in an
            // object initializer instead of using the constructor.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.OperatorID,
                Description = "Operator Number",
                DefaultValue = 117963,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // When a request carries no currency, and for every last-transaction and report
            // request, RequestHandler parses this value with Enum.Parse. It therefore has to name
            // a CurrencyCode member, or building the request throws.
            settingsService.AddSetting(new Setting(
                key: SettingType.CurrencyCode,
                description: "Currency Code (ISO 4217 Standard)",
                defaultValue: "EUR",
                type: DataType.String,
                verifyValue: SettingsService.ValidateCurrencyCode,
                required: true,
                sensitiveData: false,
                isReadOnly: false));

            

            // Returns the instance it was given, after all entries have been added.
            return settingsService;
        }
    }
}
