/*
 * Registers each plugin setting on the given service and returns that same service. Every Setting
 * carries a type, label, default, data type, a validator and three flags defined by the Setting
 * class. TCPClient reads the address and port to reach the local pay server, and the API key and
 * secret for its HTTP authorization header.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.PayWorks.Standard
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // This validator rejects every value, unlike the free-text settings below, whose
            // validators accept any value.
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Payworks on Windows, communicates with a local pay server with IP and port. To settup the connection the client needs to run the Payworks server and setup the config on that server.", DataType.String, value => false, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2019, 05, 31), DataType.Date, SettingsService.ValidateDate, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP address of the pay server", "127.0.0.1", DataType.String, SettingsService.ValidateIP, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main port for communication", 8080, DataType.Int, SettingsService.ValidatePort, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Merchant ID", "<MERCHANT_ID>", DataType.String, value => true, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.Secret, "Secret", "<MERCHANT_SECRET>", DataType.String, value => true, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.Environment, "Environment", "TEST", DataType.String, value => true, true, false, false));
            // API key and secret differ from the merchant settings above only in their second
            // flag.
            settingsService.AddSetting(new Setting(SettingType.ApiKey, "API Key", "<API_IDENTIFIER>", DataType.String, value => true, true, true, false));
            settingsService.AddSetting(new Setting(SettingType.ApiSecret, "API Secret", "<API_SECRET_KEY>", DataType.String, value => true, true, true, false));
            // Web API base URLs of the test and live environments (were fixed in EFT).
            settingsService.AddSetting(new Setting(SettingType.HttpEndpoint, "Web API URL (test environment)", "https://test.payworks.io/", DataType.String, value => true, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.Endpoint, "Web API URL (live environment)", "https://api.payworks.io/", DataType.String, value => true, true, false, false));
            // Defaults to 40 characters and is the only setting here whose first flag is false.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Number of characters in the receipt line", 40, DataType.Int, ValidateReceiptLineWidth, false, false, false));
            return settingsService;
        }
        /// <summary>
        /// Passes any value whose text parses as an int above 10, e.g. 40 or "40". "10" and "forty"
        /// throw EAException rather than returning false, and a null value throws from ToString
        /// before parsing.
        /// </summary>
        private static bool ValidateReceiptLineWidth(object value)
        {
            if(!int.TryParse(value.ToString(), out var validLineWidth))
            {
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width must be an interger value.");
            }
            if (validLineWidth <= 10)
            {
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width must be larger than 10");
            }
            else if (validLineWidth > int.MaxValue)
            {
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width can't be bigger than " + int.MaxValue + ".");
            }
            return true;
        }
    }  
}
