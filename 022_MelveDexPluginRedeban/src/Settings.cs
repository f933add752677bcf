/*
 * Registers the Redeban plugin's eight settings on the host's settings service and returns that
 * same instance. Two are read-only descriptive entries. The rest configure the serial link, the
 * response timeout that EFT turns into a wait limit, the store and POS numbers, and the password
 * that VoidAsync puts into void requests. Each entry gives its type, default, whether it is
 * required and editable, and for five of them a validator.
 */
using MelveDex.Core;
using MelveDex.Domain;
using System;
using ExternalAccessory = MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Redeban
{
    static class Settings
    {
        static internal ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Its validator returns false for any value, and the entry is read-only.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.Description,
                    Description = "Plugin Description",
                    Value = "Redeban Plugin",
                    Type = ExternalAccessory.DataType.String,
                    VerifyValue = value => false,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = true
                });

            // The release date is left at DateTime.MinValue and is read-only.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.Released,
                    Description = "Release date",
                    Value = DateTime.MinValue,
                    Type = ExternalAccessory.DataType.Date,
                    VerifyValue = SettingsService.ValidateDate,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = true
                });

            // Serial port name with a default of COM1, checked by ValidateCOMPort; the baud rate
            // below defaults to 9600.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.MessagePort,
                    Description = "COM Port",
                    Type = ExternalAccessory.DataType.String,
                    DefaultValue = "COM1",
                    VerifyValue = SettingsService.ValidateCOMPort,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.BaudRate,
                    Description = "COM Port Baud Rate",
                    Type = ExternalAccessory.DataType.Int,
                    DefaultValue = 9600,
                    VerifyValue = SettingsService.ValidateInt,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            // Given in seconds. EFT multiplies it by 1000 and adds 2000 for its wait limit, so the
            // default of 120 becomes 122000.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.TimeoutValue,
                    Description = "POS Timeout in seconds for EFT Device Response",
                    Type = ExternalAccessory.DataType.Int,
                    VerifyValue = SettingsService.ValidateInt,
                    DefaultValue = 120,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            // Store and POS numbers both default to 123 and, unlike the serial settings, have no
            // VerifyValue.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.DepartmentId,
                    Description = "Store",
                    DefaultValue = 123,
                    Type = ExternalAccessory.DataType.Int,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.POSId,
                    Description = "POS Number",
                    DefaultValue = 123,
                    Type = ExternalAccessory.DataType.Int,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            // Read by VoidAsync and passed to RequestHandler.CreateVoidRequest; it defaults to
            // 1234 and has no validator.
            settingsService.AddSetting(
                new ExternalAccessory.Setting
                {
                    Key = ExternalAccessory.SettingType.Password,
                    Description = "Password for Void/Anulacion",
                    DefaultValue = "1234",
                    Type = ExternalAccessory.DataType.String,
                    Required = true,
                    SensitiveData = false,
                    IsReadOnly = false
                });

            // Returns the instance it was given, so callers may use either reference.
            return settingsService;
        }
    }
}
