/*
 * Registers the plugin's setting definitions on the settings service it is given and returns that
 * same service; EAManagement calls it once in its constructor. Each definition carries a key, data
 * type, validator and flags for required, sensitive and read-only. The network settings come in
 * two pairs: the PED address and main port, and the local listening address and secondary port
 * that CommunicationService reads to build its TCP listener. A timeout and a receipt line width
 * complete the set.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.RenbeNor
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only information. Its validator rejects every value, so no value passes
            // verification.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "RenbeNor plugin",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            
            // Read-only, checked with the shared date validator.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new System.DateTime(2024, 8, 7),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            
            // The validator accepts any value, and the default equals the initial value, so a
            // reset still gives TCP.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Connection,
                Description = "Connection type",
                Value = ConnectionType.TCP,
                Type = DataType.ConnectionType,
                VerifyValue = value => true,
                Required = true,
                DefaultValue = ConnectionType.TCP
            });

            // The address of the payment terminal itself, checked by the shared IP validator.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.IPAddress,
                Description = "IP Address of the PED",
                Value = "192.168.68.68",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true
            });

            // The PED's port, separate from SecondaryPort, which is where the POS listens.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "TCP Port of the PED. Contact RenbeNor to change this.",
                Value = 8900,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true
            });

            // Read by CommunicationService together with AdditionalIpAddress to set up the
            // listener for requests coming from the PED.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.SecondaryPort,
                Description = "TCP Port of the POS to listen for requests from PED.",
                Value = 9900,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true
            });
            
            // The only setting here marked not required. It stays editable, and
            // CommunicationService passes it to the listener.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout setting for TCP connections to the PED in seconds",
                Value = 60,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            // Must pass both ValidateIP here and IPAddress.TryParse in CommunicationService, where
            // a failure throws when the service is constructed.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.AdditionalIpAddress,
                Description = "IP address for POS to listen for requests from PED",
                Value = "127.0.0.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true
            });

            // Unlike the others, it sets only DefaultValue and no Value, while still being marked
            // required. It is validated as a plain integer.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
                DefaultValue = 40,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
                
            });
            
            // The same instance that was passed in is returned, which lets EAManagement create and
            // fill the service in one expression.
            return settingsService;
        }
    }
}
