/*
 * Registers the plugin's configuration with a settings service and supplies a validator for each
 * entry. CreateSettings adds every setting with a label, a default value, a data type and a
 * validation delegate, many of them the private methods below. Each private validator that rejects
 * a value logs an error through the plugin logger and then throws an EAException with
 * ConfigurationError instead of returning false. The integration method and postback url
 * validators store the values they accept in static fields and each reads the other's, so their
 * results depend on the order in which they run.
 */
using System;
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal class Settings
    {
        /// <summary>
        /// These fields are static, so every Settings instance shares them.
        /// ValidateIntegrationMethod reads postbackUrl and writes integrationMethod, and
        /// ValidatePostbackUrl does the reverse. Until first written they hold their defaults:
        /// Postback (value 0) and null.
        /// </summary>
        private static IntegrationMethod integrationMethod;
        private static string postbackUrl;
        private readonly IPluginLogger _pluginLogger;

        public Settings(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Adds each setting in turn and returns the same service. The description and release
        /// entries are read-only; the description validator always returns false and the gift card
        /// ECR id validator always returns true. The timeout and polling delay share
        /// ValidateTimeout, the two host addresses share ValidateHostAddress and the three tip
        /// percentages share ValidateTipPercentage. The API token is flagged as sensitive data. The
        /// defaults for tip option and integration method come from enum ToString, which yields the
        /// member names their validators match.
        /// </summary>
        internal ISettingsService CreateSettings(ISettingsService settingsService)
        {
            /*************************************/
            settingsService.AddSetting(
                new Setting(SettingType.Description, "Plugin Description", "Moneris is a cloud solution that connects to a terminal using pairing code. A previus setup in a portal is needed before communications can be established. Please readup on the methods available before selection is done.",
                    DataType.String, (value) => { return false; }, true, isReadOnly: true));
            /*************************************/
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2019, 12, 9), DataType.Date, SettingsService.ValidateDate, true, isReadOnly: true));
            /*************************************/
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Client side connection timeout in seconds", 60, DataType.Int, ValidateTimeout));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.DelayValue, "Polling delay in seconds. To ensure that Moneris' servers do not mistake your polling requests for a network security attack the recomended value by Moneris is 2 seconds", 2, DataType.Int, ValidateTimeout));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Number of characters in the receipt line", 40, DataType.Int, ValidateReceiptLineWidth, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Store ID", "Insert StoreID here", DataType.String, ValidateMerchant, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal No.", "Insert Terminal number here", DataType.String, ValidateTerminalId, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.ApiToken, "API Token for cloud connection", "YOUR_API_TOKEN", DataType.String, ValidateAPIKey, sensitiveData: true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.HostAddress, "Moneris Host Address", "https://ippostest.moneris.com/Terminal/", DataType.String, ValidateHostAddress, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.TipOption, "Tip Options", TipOption.ByAmountOrPercentage.ToString(), DataType.String, ValidateTipOption));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.TaxOnSubTotalAmount, "Tax on subtotal amount. (Tip is excluded from tax)", false, DataType.Bool, SettingsService.ValidateBool));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.DisplayAmountSelection, "Display Tip Amount Selection on terminal", true, DataType.Bool, SettingsService.ValidateBool));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.DisplayPercentageSelection, "Display Tip Percentage Selection on terminal", true, DataType.Bool, SettingsService.ValidateBool));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.TipWarningThreshold, "TipWarningThreshold", 0, DataType.Int, SettingsService.ValidateInt));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.PredefinedPercentage1, "Tip Percentage Option 1", 0, DataType.Int, ValidateTipPercentage));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.PredefinedPercentage2, "Tip Percentage Option 2", 0, DataType.Int, ValidateTipPercentage));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.PredefinedPercentage3, "Tip Percentage Option 3", 0, DataType.Int, ValidateTipPercentage));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.IntegrationMethod, "Integration Method", IntegrationMethod.Polling.ToString(), DataType.String, ValidateIntegrationMethod));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.PostbackUrl, "Postback Url", "http://localdev.example/pay//paymentresponse.aspx", DataType.String, ValidatePostbackUrl, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.AdditionalIpAddress, "Host Address (VCCT.MONERIS.COM, VCTT.MONERIS.COM, VCP.MONERIS.COM)", "VCTT.MONERIS.COM", DataType.String, SettingsService.ValidateString, true));

            /*************************************/
            /* ------------------------------ Gift Card Settings ------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.EntryMethod, "Entry Method (Leave this field empty to allow all card entry methods)", "", DataType.String, ValidateEntryMethod, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.SecondaryHostAddress, "Gift Card Host Address", "mpg1t.moneris.io", DataType.String, ValidateHostAddress, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.GiftAndLoyaltyCardEcrId, "Gift Card ECR Id", "", DataType.String, (value) => { return true; }, true));
            /* ------------------------------------------------------------------------------------------------------------------------------------------------------ */
            settingsService.AddSetting(new Setting(SettingType.Language, "Language code for gift card response (1=English, 2=French, 3=Bilingual)", "2", DataType.String, SettingsService.ValidateString, true));

            return settingsService;
        }

        /// <summary>
        /// Accepts only integers above 10. The default "40" passes, "10" fails the second check,
        /// and "40.5" fails parsing because int.TryParse accepts no decimal point.
        /// </summary>
        private bool ValidateReceiptLineWidth(object value)
        {
            if (!int.TryParse(value.ToString(), out var number))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Line width must be an interger value");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width must be an interger value.");
            }

            if (number <= 10)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Line width must be larger than 10");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width must be larger than 10");
            }

            if (number > int.MaxValue)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Line width can't be bigger than " + int.MaxValue);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Line width can't be bigger than " + int.MaxValue + ".");
            }

            return true;
        }

        /// <summary>
        /// Rejects only the empty string: a value of spaces has a length above zero and passes, as
        /// does the placeholder default text.
        /// </summary>
        private bool ValidateMerchant(object value)
        {
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Store ID must be set");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Store ID must be set.");
            }

            return true;
        }

        /// <summary>
        /// Applies the same empty-only rule as ValidateMerchant, here to the terminal number.
        /// </summary>
        private bool ValidateTerminalId(object value)
        {
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal No. must be set");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Terminal No. must be set.");
            }

            return true;
        }

        /// <summary>
        /// Applies the same empty-only rule as ValidateMerchant, here to the API token.
        /// </summary>
        private bool ValidateAPIKey(object value)
        {
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "API Token must be set");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "API Token must be set.");
            }

            return true;
        }

        /// <summary>
        /// An empty value passes; any other text must equal a TipOption name exactly under ordinal
        /// comparison. "ByPercentage" passes, while "bypercentage" and the number "2" fail.
        /// </summary>
        private bool ValidateTipOption(object tipOption)
        {
            if (!string.IsNullOrEmpty(tipOption.ToString()) && !Enum.GetNames(typeof(TipOption)).Contains(tipOption.ToString()))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not parse value to TipOption, type: " + tipOption);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Could not parse value to TipOption");
            }

            return true;
        }

        /// <summary>
        /// Checks only that the text parses as an int, with no range enforced, so "-5" and "150"
        /// both pass.
        /// </summary>
        private bool ValidateTipPercentage(object tipPercentage)
        {
            if (!int.TryParse(tipPercentage.ToString(), out _))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not parse value to TipPercentage, type: " + tipPercentage);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Could not parse value to TipPercentage");
            }

            return true;
        }

        /// <summary>
        /// Requires an exact IntegrationMethod name before parsing, so "Both" passes but "2" fails
        /// the name check even though Enum.TryParse alone would accept it. The parsed method is
        /// then stored in the static field that ValidatePostbackUrl reads.
        /// </summary>
        private bool ValidateIntegrationMethod(object method)
        {
            // When the name check fails, the || skips TryParse and the method throws, so output is
            // read only after a successful parse.
            if (!Enum.GetNames(typeof(IntegrationMethod)).Contains(method.ToString()) || !Enum.TryParse(method.ToString(), out IntegrationMethod output))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not parse value to IntegrationMethod, type: " + method);
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Could not parse value to IntegrationMethod");
            }

            // Postback and Both need a postback url, taken from the static field last set by
            // ValidatePostbackUrl. If that validator has not run yet, the field is still null and
            // this check throws.
            if (output == IntegrationMethod.Postback || output == IntegrationMethod.Both)
            {
                // IsNullOrWhiteSpace covers both the initial null and a blank url that
                // ValidatePostbackUrl has stored.
                if (string.IsNullOrWhiteSpace(postbackUrl))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Postback Url can't be empty when Integration Method is Postback or Both");
                    throw new EAException(EAException.EAErrorCode.ConfigurationError, "Postback Url can't be empty when Integration Method is Postback or Both.");
                }
            }

            integrationMethod = output;
            return true;
        }

        /// <summary>
        /// Accepts the empty string or exactly one of the listed single capital letters. The
        /// comparison is ordinal, so a lower-case letter or any padding fails.
        /// </summary>
        private bool ValidateEntryMethod(object value)
        {
            var stringValue = value.ToString();
            if (stringValue.Equals(string.Empty) || stringValue.Equals("B") || stringValue.Equals("C") || stringValue.Equals("D") || stringValue.Equals("E") || stringValue.Equals("H") || stringValue.Equals("M") || stringValue.Equals("U") || stringValue.Equals("T"))
            {
                return true;
            }

            _pluginLogger.Log(LoggingLevel.ERROR, "Please enter a valid entry method, see moneris documentation for further info on entry methods");
            throw new EAException(EAException.EAErrorCode.ConfigurationError, "Please enter a valid entry method, see moneris documentation for further info on entry methods");
        }

        /// <summary>
        /// An empty or whitespace url is refused only while the stored integration method is
        /// Postback or Both. That field starts as Postback, so a blank url is refused until
        /// ValidateIntegrationMethod has stored Polling.
        /// </summary>
        private bool ValidatePostbackUrl(object value)
        {
            var stringValue = value.ToString();
            // The inner if is the sole body of the outer one, so a non-blank url skips the method
            // check entirely.
            if (string.IsNullOrWhiteSpace(stringValue))
                if (integrationMethod == IntegrationMethod.Postback || integrationMethod == IntegrationMethod.Both)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Postback Url can't be empty when Integration Method is Postback or Both");
                    throw new EAException(EAException.EAErrorCode.ConfigurationError, "Postback Url can't be empty when Integration Method is Postback or Both.");
                }

            // Stores the value even when it is blank; this stored value is what the integration
            // method check reads later.
            postbackUrl = stringValue;
            return true;
        }

        /// <summary>
        /// Rejects empty or whitespace-only text and checks nothing else, so any non-blank text
        /// passes.
        /// </summary>
        private bool ValidateHostAddress(object value)
        {
            if (string.IsNullOrWhiteSpace(value.ToString()))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Host address can't be empty");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Host address can't be empty.");
            }

            return true;
        }

        /// <summary>
        /// Serves both the connection timeout and the polling delay: any integer of zero or more
        /// passes. "0" and "60" pass, while "-1" and "2.5" fail.
        /// </summary>
        private bool ValidateTimeout(object value)
        {
            if (!int.TryParse(value.ToString(), out var number))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout has to be an integer value");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Timeout has to be an integer value.");
            }

            if (number < 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout can't be a negative number");
                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Timeout can't be a negative number.");
            }

            return true;
        }
    }

    /// <summary>
    /// ValidateTipOption accepts these names from the setting text, not their numbers.
    /// </summary>
    public enum TipOption
    {
        ByAmountOrPercentage = 0,
        ByDollarAmount = 1,
        ByPercentage = 2,
        Disabled = 3
    }

    /// <summary>
    /// ValidateIntegrationMethod accepts only these names. Postback, value 0, is also the starting
    /// value of the static field that ValidatePostbackUrl checks.
    /// </summary>
    public enum IntegrationMethod
    {
        Postback = 0,
        Polling = 1,
        Both = 2
    }
}
