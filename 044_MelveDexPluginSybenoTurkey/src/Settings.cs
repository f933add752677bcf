/*
 * Registers each plugin setting on the given service with a label, default value, data type and
 * validator. It then returns that same service, which EAManagement keeps as its settings store.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Sybeno.Turkey
{
    /// <summary>
    /// Contains the list of all the settings available for this plugin
    /// </summary>
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Sybeno for Turkey", DataType.String, value => false, isReadOnly: false));
            settingsService.AddSetting(new Setting(SettingType.MessagePort, "COM port of terminal (ex. 'COM5')", "COM5", DataType.String, value => SettingsService.ValidateCOMPort(value)));
            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal ID", "12345678", DataType.String, value => SettingsService.ValidateTerminalId(value)));            
            settingsService.AddSetting(new Setting(SettingType.Password, "Admin password on terminal for functions such as Z report or standalone refund", "0000", DataType.String, value => SettingsService.ValidateTerminalId(value)));
            // EAManagement reads both int settings when building the department table for
            // DAL.GetProperties. int.Parse of the value's text throws on non-numeric input, and
            // the check only passes positive counts: 12 passes, 0 fails.
            settingsService.AddSetting(new Setting(SettingType.DepartmentId, "Number of departments", 12, DataType.Int, value => int.Parse(value.ToString()) > 0));
            settingsService.AddSetting(new Setting(SettingType.TaxOnSubTotalAmount, "Number of tax rates", 8, DataType.Int, value => int.Parse(value.ToString()) > 0));
            return settingsService;
        }
    }
}
