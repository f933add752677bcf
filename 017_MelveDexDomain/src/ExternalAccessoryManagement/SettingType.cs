using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Enumeration of the terminal settings
    /// </summary>
    [Serializable()]
    public enum SettingType
    {
        /// <summary>
        /// Primary IP address
        /// </summary>
        IPAddress,
        /// <summary>
        /// Primary Port number
        /// </summary>
        MainPort,
        /// <summary>
        /// Secondary Port
        /// </summary>
        SecondaryPort,
        /// <summary>
        /// Message Port
        /// </summary>
        MessagePort,
        /// <summary>
        /// Timeout value
        /// </summary>
        TimeoutValue,
        /// <summary>
        /// Application uses encryption
        /// </summary>
        UseEncryption,
        /// <summary>
        /// ID of the merchant
        /// </summary>
        MerchantID,
        /// <summary>
        /// Length of printing line
        /// </summary>
        ReceiptLineWidth,
        /// <summary>
        /// Custom text printed on the receipt
        /// </summary>
        UserFieldOnReceipt,
        /// <summary>
        /// Software identity fields, with no further rules shown.
        /// </summary>
        SoftwareVersion,
        SoftwareName,
        SoftwareManufacturer,
        /// <summary>
        /// Serial number of the terminal
        /// </summary>
        SerialNumber,
        /// <summary>
        /// Password used for encryption
        /// </summary>
        Password,
        /// <summary>
        /// Host address
        /// </summary>
        HostAddress,
        /// <summary>
        /// ID of the terminal
        /// </summary>
        TerminalID,
        /// <summary>
        /// Connection and environment identifiers used by plugins.
        /// </summary>
        Environment,
        ApiKey,
        /// <summary>
        /// Last used Sale ID
        /// </summary>
        SaleId,
        Connection,
        KeyIdentifier,
        /// <summary>
        /// Information about the plugin version
        /// </summary>
        Version,
        /// <summary>
        /// Information about the plugin
        /// </summary>
        Description,
        /// <summary>
        /// Password used for validating timestamps in EB2 message signatures
        /// </summary>
        Secret,
        /// <summary>
        /// Can also be known as API Key, IDToken or AccountId.
        /// </summary>
        ApiSecret,
        /// <summary>
        /// LaneID or OperatorID in some US applications
        /// </summary>
        IntegrationMethod,
        /// <summary>
        /// Tip, cashback and surcharge settings follow; all values are positional.
        /// </summary>
        PostbackUrl,
        TipOption,
        UserName,
        /// <summary>
        /// Release number of the plugin
        /// </summary>
        Released,
        /// <summary>
        /// Cashback limits are kept per card scheme, so each scheme has its own setting.
        /// </summary>
        EnableCashback,
        InteracCashbackLimit,
        VisaCashbackLimit,
        MastercardCashbackLimit,
        /// <summary>
        /// The three predefined amounts and the three predefined percentages form parallel sets of
        /// three options.
        /// </summary>
        PredefinedAmount1,
        PredefinedAmount2,
        PredefinedAmount3,
        AllowCashbackCustomEntry,
        Endpoint,
        HttpEndpoint,
        CallBackEndpoint,
        EnableSurcharge,
        SurchargeFeeOnInterac,
        SurchargeFeeOnInteracCashback,
        /// <summary>
        /// New settings must be appended at the end, because the numeric value of every existing
        /// member depends on its position.
        /// </summary>
        ThresholdLimit,
        /// <summary>
        /// Payment entry mode from the POS. Possible values are MAIL ORDER (Mail Order/Telephone Order MOTO), MANUAL (keyed) and SWIPE (magnetic stripe of the card is swiped).
        /// </summary>
        EntryMethod,
        /// <summary>
        /// If Unique POS ID is used or not. If not, POSID must be set to 0.
        /// </summary>
        UseUniquePOSID,
        /// <summary>
        /// ID of the POS system integrated so that POS can implement multiple unique terminals. UseUniquePOSID must be set to True to send the POS ID in the messages sent to the terminal.
        /// </summary>
        POSId,
        /// <summary>
        /// Always scanning PED for gift card, even if there isn't a hardware PED.
        /// </summary>
        ScanPED,
        /// <summary>
        /// Must the gift card be swiped first, before the barcode scanner scans anything.
        /// </summary>
        SwipeGiftCard,
        /// <summary>
        /// Plain identifiers and flags; their meaning is defined by each plugin.
        /// </summary>
        DepartmentId,
        PaaSPluginId,
        MaxNumberOfConnectedTerminals,
        OperatorID,
        BaudRate,
        DisablePrinting,
        ApiToken,
        ContentType,
        ApplicationManufacturer,
        ReceiptAutoPrint,
        ApplicationID,
        ReprintType,
        CutReceipt,
        FilePath,
        EnableVoiceAuthentication,
        RawResponseStatus,
        AdminKey,
        CurrencyCode,
        DelayValue,
        PrinterOnTerminal,
        RequireSignature,
        URLPrefix,
        ForceMKEAvailability,
        Days,
        ReportDetails,
        AddHTMLSpaceInReceipt,
        PostalCode,
        Language,
        UseID,
        RedirectUrl,
        Country,
        HardwareBrand,
        HardwareModel,
        Company,
        SkipAuthorization,
        Specifications,
        AutoApproveSignature,
        EnableLoyalty,
        TransactionType,
        EnablePspLogs,
        /// <summary>
        /// These pair with PredefinedAmount1 to 3 and are shown as options when percentage
        /// selection is displayed.
        /// </summary>
        PredefinedPercentage1,
        PredefinedPercentage2,
        PredefinedPercentage3,
        LaneId,
        EnableToken,
        TokenType,
        AllowPartial,
        EnableDCC,
        AdditionalIpAddress,
        SecondaryHostAddress,
        GiftAndLoyaltyCardEcrId,
        PaymentMode,
        AskPrintCustomerReceipt,
        AskPrintMerchantReceipt,
        TaxOnSubTotalAmount,
        DisplayAmountSelection,
        DisplayPercentageSelection,
        TipWarningThreshold,
        /// <summary>
        /// Get tip only on a subtotal amount.
        /// </summary>
        TipOnSubtotalAmount,
        /// <summary>
        /// Enable webhooks transaction status 
        /// </summary>
        WebhooksEnabled,
        /// <summary>
        /// Get pre-auth amount to start a pre-auth embosser transaction
        /// </summary>
        TokenPreAuthAmount,
        /// <summary>
        /// Last member; append new settings after this one.
        /// </summary>
        AllowReferencedRefund,
        /// <summary>
        /// How long a transaction's status is polled for, in seconds
        /// </summary>
        PollingTimeout
    }
}
