/*
 * Names the capabilities a terminal integration can report through
 * IEAManagement.GetPluginFeaturesAsync. Many members share a name with an interface in this
 * namespace, for example Pair with IPair and Reader with IReader. Values are implicit, running
 * from PED at 0 to BarcodePrintingFromString at 68, so adding a member anywhere but the end
 * renumbers every member after it, which matters wherever the numbers are stored or sent.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Interface types.
    /// </summary>
    public enum InterfaceTypes
    {
        PED,
        PIS,
        ExternalConfiguration,
        BarcodeReader,
        Printer,
        GiftCard,
        EAManagement,
        LineItems,
        Reprint,
        Pair,
        PairOnPOS,
        PairOnTerminal,
        Mobile,
        Signature,
        Session,
        Cancel,
        GetTransaction,
        OfflineEFT,
        AdditionalData,
        CardData,
        CardVerification,
        SignatureVerification,
        VoiceAuthentication,
        AmountConfirmation,
        PreAuth,
        QR,
        Report,
        BitmapPrinting,
        LineFeedPrinting,
        PrinterFontHandle,
        ReceiptPrinting,
        TextPrinting,
        ReprintLast,
        ReprintReceipt,
        LineItemsManagement,
        LineItemsDisplay,
        Properties,
        Token,
        TokenSubscription,
        Verification,
        Installments,
        UpdatePreAuth,
        CancelPreAuth,
        CashbackFromPOS,
        CashbackOnTerminal,
        ManualEntryFromPOS,
        MOTOFromPOS,
        ProductLevelBlocking,
        ReceiptInResponse,
        ReferencedRefund,
        StandaloneRefund,
        SurchargeFromPOS,
        TaxFromPOS,
        TipFromPOS,
        TipOnTerminal,
        TokenEFT,
        TokenInResponse,
        VoidAny,
        Voucher,
        Reader,
        VoidHandledAsRefund,
        ForceFlagPossible,
        InstallmentFromPOS,
        InstallmentFromPED,
        CaptureCustomerData,
        ECOM,
        StoredCredential,
        DisplayOnTerminalScreen,
        /// <summary>
        /// Last member, value 68; new capabilities appended after it leave all earlier values
        /// unchanged.
        /// </summary>
        BarcodePrintingFromString
    }
}
