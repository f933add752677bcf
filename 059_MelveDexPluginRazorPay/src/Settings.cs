/*
 * Registers the plugin's configurable settings with their labels, defaults, data types and
 * validators. It returns the same settings service it was given.
 */
namespace MelveDex.Plugin.RazorPay;

using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

internal static class Settings
{
    internal static ISettingsService CreateSettings(ISettingsService settingsService)
    {
        // VerifyValue rejects every value and the entry is flagged read-only, so the description
        // text cannot be changed.
        settingsService.AddSetting(new Setting
        {
            Key = SettingType.Description,
            Description = "Plugin Description",
            Value = "Razorpay is a cloud based plugin that uses a webservice API to communicate with the terminal",
            Type = DataType.String,
            VerifyValue = value => false, // This value is read-only and cannot be changed
            Required = true,
            SensitiveData = false,
            IsReadOnly = true // Mark this setting as read-only
        });

        // Read-only entry whose default is DateTime.MinValue and whose values are checked by the
        // date validator.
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

        settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal ID", "Insert Terminal ID here", DataType.String, SettingsService.ValidateString));
        settingsService.AddSetting(new Setting(SettingType.UserName, "UserName", "Insert Username here", DataType.String, SettingsService.ValidateString));

        // Two base addresses, per their labels: the first for pay, status and cancel, the second
        // for refund, void, last-transaction and receipt calls.
        settingsService.AddSetting(new Setting(SettingType.Endpoint, "API Endpoint (Pay, Status, Cancel)", "https://demo.ezetap.com/api/3.0/p2padapter/", DataType.String, SettingsService.ValidatePath));
        settingsService.AddSetting(new Setting(SettingType.HttpEndpoint, "API Endpoint (Refund, Void, GetLastTrans, GetReceipt)", "https://demo.ezetap.com/api/2.0/", DataType.String, SettingsService.ValidatePath));
        settingsService.AddSetting(new Setting(SettingType.ApiKey, "API Key", "Insert API Key here", DataType.String, SettingsService.ValidateString, false, true, false));

        settingsService.AddSetting(new Setting(SettingType.PaymentMode, "Payment Mode (CASH, CARD, UPI, BHARATQR, ALL)", "ALL", DataType.String, SettingsService.ValidateString));
        // Given in seconds. EFTService multiplies it by 1000 to set the purchase cancellation
        // timer, so the default of 180 gives three minutes.
        settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout value in seconds until transaction is cancelled", 180, DataType.Int, SettingsService.ValidateTimeout));
        settingsService.AddSetting(new Setting(SettingType.DelayValue, "Delay value in seconds between polling status", 1, DataType.Int, SettingsService.ValidateTimeout));
        // Passed as the line width to every receipt and report parse in ResponseHandler.
        settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Width of receipts", 40, DataType.Int, SettingsService.ValidateInt));

        return settingsService;
    }
}
