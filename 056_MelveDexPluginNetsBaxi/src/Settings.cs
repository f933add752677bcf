/*
 * Registers each configuration entry the plugin uses on the given settings service and returns
 * that same service. Each entry pairs a key with a description, a default value, a data type, a
 * validator, and flags for required, sensitive and read-only, so the host can show, check and
 * store it. ValidateConnectionType is the only validator defined here; the rest come from
 * SettingsService or are inline lambdas. GiftCardService later reads the OperatorID entry through
 * the same service.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.Baxi
{
    /// <summary>
    /// Static, with only internal members, so it is reachable only from within this assembly.
    /// </summary>
    static class Settings
    {

        /// <summary>
        /// Adds entries to the passed service in place, in the order written here, and returns it.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {

            // Read-only informational text; its inline verifier returns false for any value.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "Nets Baxi supports both USB and ETH connections. Set the connection type under \"Connection type\".",
                Type = DataType.String,
                VerifyValue = value => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Uses the positional constructor: key, description, default, data type and validator,
            // followed by three boolean flags; the default is a fixed date checked with
            // SettingsService.ValidateDate.
            settingsService.AddSetting(new Setting(
                SettingType.Released,
                "Release date",
                new DateTime(2021, 07, 07),
                DataType.Date,
                SettingsService.ValidateDate,
                true,
                false,
                true
            ));

            // Accepts "USB" or "ETH" in any letter case through ValidateConnectionType; the
            // default is USB.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.Connection,
                Description = "Connection type (\"USB\" or \"ETH\")",
                DefaultValue = "USB",
                Type = DataType.String,
                VerifyValue = ValidateConnectionType,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Optional integer port checked by SettingsService.ValidatePort; its description
            // restricts it to USB connections.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.MessagePort,
                Description = "COM Port (USB connection only)",
                DefaultValue = 10,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Host address checked by SettingsService.ValidateIP and marked required whatever the
            // connection type.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.IPAddress,
                Description = "Host IP address",
                DefaultValue = "203.0.113.10",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Required host port, validated by SettingsService.ValidatePort like the other ports.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.MainPort,
                Description = "Host port",
                DefaultValue = 9670,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Optional listening port whose description ties it to ETH connections.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.SecondaryPort,
                Description = "Socket listener port for ETH connection",
                DefaultValue = 6001,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Optional; the inline verifier accepts any value, so no format is enforced on the POS
            // ID.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.POSId,
                Description = "Unique POS ID",
                DefaultValue = "",
                Type = DataType.String,
                VerifyValue = value => { return true; },
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Required operator ID that GiftCardService reads through its operID property for
            // every deposit and balance request; any value passes the inline verifier, including
            // non-numeric text.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.OperatorID,
                Description = "Operator ID",
                DefaultValue = "0000",
                Type = DataType.String,
                VerifyValue = value => { return true; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // The escaped default becomes C:\baxi\logfiles at run time; any string is accepted, so
            // nothing here checks that the folder exists.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.FilePath,
                Description = "Baxi log file path",
                DefaultValue = "C:\\baxi\\logfiles",
                Type = DataType.String,
                VerifyValue = value => { return true; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Checked only as an integer by SettingsService.ValidateInt, not against a list of
            // allowed rates.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.BaudRate,
                Description = "Baud rate",
                DefaultValue = 57600,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Timeout in seconds, checked only as an integer by SettingsService.ValidateInt.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.TimeoutValue,
                Description = "Timeout in seconds",
                DefaultValue = 90,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Boolean flag checked by SettingsService.ValidateBool; off by default.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.UseID,
                Description = "Use card issuer ID",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Stored under the PrinterOnTerminal key, although its description concerns removing
            // form feed characters from receipts; off by default.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.PrinterOnTerminal,
                Description = "Remove Form feed (\\f) character from receipts, character is commonly used as page separator",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Loyalty support stays off unless this flag is set.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.EnableLoyalty,
                Description = "Enable loyalty",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Stored under ReportDetails; of the boolean entries here, it is the only one that
            // defaults to true, so by default GetZReport performs reconciliation, as its
            // description says.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.ReportDetails,
                Description = "EFT \"GetZReport()\" performs reconciliation",
                DefaultValue = true,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Vendor software name sent to the terminal in VendorInfoExtended (DAL.GetVendorInfoString);
            // the merchant and the version there are the service's own settings.
            settingsService.AddSetting(new Setting
            {
                Key = Domain.ExternalAccessoryManagement.SettingType.SoftwareName,
                Description = "Vendor software name sent to the terminal",
                DefaultValue = "MelveDex",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Returns the same instance it was given, which lets the caller chain the call.
            return settingsService;
        }

        /// <summary>
        /// Compares the upper-cased text of the value, so "usb" and "Eth" pass, but surrounding
        /// spaces are not trimmed, so " ETH" fails. A null value throws NullReferenceException from
        /// ToString before the switch is reached.
        /// </summary>
        internal static bool ValidateConnectionType(object value)
        {
            var connectionType = value.ToString().ToUpper();

            switch (connectionType)
            {
                case "USB":
                    break;
                case "ETH":
                    break;
                // Invalid input throws an EAException with ConfigurationError instead of returning
                // false, so this validator never returns false.
                default:
                    throw new Domain.ExternalAccessoryManagement.EAException(Domain.ExternalAccessoryManagement.EAException.EAErrorCode.ConfigurationError, $"Connection type '{connectionType}' is not valid. Please enter value 'USB' for USB connection or 'ETH' for ethernet connection");
            }

            return true;
        }
    }
}
