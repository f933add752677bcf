/*
 * Registers the plugin's configuration entries with an injected settings service and supplies the
 * validators for three of them. CreateSettings adds one Setting per key, each with a description,
 * default value, data type and VerifyValue delegate, then hands back the same service instance it
 * was given, now populated. Every validator defined here either returns true or throws an
 * EAException with ConfigurationError, so an invalid value surfaces as an exception rather than as
 * false. The other delegates call static checks on SettingsService.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using static MelveDex.Domain.ExternalAccessoryManagement.EAException;
using static MelveDex.Domain.ExternalAccessoryManagement.Setting;

namespace MelveDex.Plugin.AdyenCom.Switch
{
    public class Settings
    {
        /// <summary>
        /// The service is supplied by the caller and filled in place by CreateSettings, so the
        /// registered entries live on that shared instance rather than on this class.
        /// </summary>
        private readonly ISettingsService _settingsService;

        public Settings(ISettingsService settingsService)
        {
            this._settingsService = settingsService;
        }

        /// <summary>
        /// Adds the entries in the order written and returns the same service reference it was
        /// built with, so callers can chain on the result.
        /// </summary>
        public ISettingsService CreateSettings()
        {
            // The default "TEST" is one of the two values ValidateEnvironment accepts, so the
            // unedited default passes its own check.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.Environment,
                Description = "Environment",
                DefaultValue = "TEST",
                Type = DataType.String,
                VerifyValue = (x) => ValidateEnvironment(x),
                Required = true
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "Merchant ID",
                DefaultValue = "Test_MelriVik_POS",
                Type = DataType.String,
                VerifyValue = (x) => ValidateMerchant(x),
                Required = true
            });
            // This default is placeholder text that still has to pass
            // SettingsService.ValidateTerminalId, so a value must be entered for the setting to
            // verify.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.TerminalID,
                Description = "Terminal ID",
                DefaultValue = "Insert Terminal ID here",
                Type = DataType.String,
                VerifyValue = (x) => SettingsService.ValidateTerminalId(x),
                Required = true
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.SaleId,
                Description = "Unique identifier of the ECR",
                DefaultValue = "POS0001",
                Type = DataType.String,
                VerifyValue = (x) => SettingsService.ValidateString(x)
            });
            // Stored as an Int with a default of 120; the unit is not stated here, and the
            // accepted range is up to SettingsService.ValidateTimeout.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout",
                DefaultValue = 120,
                Type = DataType.Int,
                VerifyValue = x => SettingsService.ValidateTimeout(x),
            });
            // The default of 40 passes ValidateReceiptLineWidth, which requires a value above 10.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Number of characters in the receipt line",
                DefaultValue = 40,
                Type = DataType.Int,
                VerifyValue = x => ValidateReceiptLineWidth(x),
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.AddHTMLSpaceInReceipt,
                Description = "Replace char space with HTML space",
                DefaultValue = true,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x),
                IsReadOnly = false,
                SensitiveData = false,
                Required = true
            });

            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.SwipeGiftCard,
                Description = "Swipe gift card. If set to false, gift card number is manually entered on terminal",
                DefaultValue = true,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x),
                IsReadOnly = false,
                SensitiveData = false,
                Required = true
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.EnableCashback,
                Description = "Enabled if cashback will be included in the request",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x)
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.TipOnSubtotalAmount,
                Description = "Calculate tips on subtotal amount",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x),
                IsReadOnly = false,
                SensitiveData = false,
                Required = true
            });
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.DisablePrinting,
                Description = "Disable all printing on terminals with printer",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x),
            });
            // Unlike the other Bool settings, the verifier here accepts any value without calling
            // ValidateBool.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.WebhooksEnabled,
                Description = "Plugin is running in LS Pay Service, a port has been opened and webhooks have been set up in the Adyen portal.",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = x => true,
                IsReadOnly = false,
                SensitiveData = false,
                Required = true
            });

            // Read by a referenced refund: when set, the refund goes ahead without webhooks.
            _settingsService.AddSetting(new Setting
            {
                Key = SettingType.AllowReferencedRefund,
                Description = "Allow referenced refunds without webhooks (not recommended)",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = x => SettingsService.ValidateBool(x)
            });

            return _settingsService;
        }

        /// <summary>
        /// The value is upper-cased before comparison, so "test" or "Live" pass, while "prod"
        /// throws the LIVE/TEST message.
        /// </summary>
        internal bool ValidateEnvironment(object value)
        {
            var val = value.ToString().ToUpper();
            // An empty string is checked first so it gets the "must be set" message instead of the
            // LIVE/TEST one.
            if (val.Length == 0)
                throw new EAException(EAErrorCode.ConfigurationError, "Environment must be set.");
            else if (!val.Equals("TEST") && !val.Equals("LIVE"))
                throw new EAException(EAErrorCode.ConfigurationError, "Environment settings aren't right (LIVE/TEST).");
            return true;
        }

        internal bool ValidateMerchant(object value)
        {
            // Only the length of the string form is checked, so a single space counts as set and
            // passes.
            if (value.ToString().Length == 0)
                throw new EAException(EAErrorCode.ConfigurationError, "Value must be set.");
            return true;
        }

        internal bool ValidateReceiptLineWidth(object value)
        {
            // Parsing the string form means both the int 40 and the string "40" are accepted,
            // while "abc" throws the integer message.
            if (!int.TryParse(value.ToString(), out var val))
                throw new EAException(EAErrorCode.ConfigurationError, "Line width must be an integer value.");
            // The bound is exclusive: 10 throws, and 11 is the smallest accepted width.
            if (val <= 10)
                throw new EAException(EAErrorCode.ConfigurationError, "Line width must be larger than 10");

            return true;
        }
    }
}
