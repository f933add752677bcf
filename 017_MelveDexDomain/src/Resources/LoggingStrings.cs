/*
 * Log text fragments in three groups, marked by the inline comments: exception prefixes,
 * informational lines, and names of invoked methods. Most exception entries end in ': ', so any
 * text joined after them follows as a labelled value. InvalidResultCode and ClientIdTooLong are
 * composite format strings whose numbered placeholders are filled in order by string.Format. As
 * constants, these strings are compiled into every caller, so edits need those callers rebuilt.
 */
namespace MelveDex.Domain.Resources
{
    public static class LoggingStrings
    {
        //Exception
        public const string InitError = "Error in init: ";
        /// <summary>
        /// Format string in which {0} takes the required result code and {1} the actual one; for
        /// example, string.Format(InvalidResultCode, ResultCode.Success, ResultCode.Error) gives
        /// "Result code needs to be Success but was Error".
        /// </summary>
        public const string InvalidResultCode = "Result code needs to be {0} but was {1}";
        /// <summary>
        /// From here, most exception prefixes pair with a method name in the last group; for
        /// example, PurchaseException pairs with Purchase, whose value is "PurchaseAsync()".
        /// </summary>
        public const string PurchaseException = "Purchase exception: ";
        public const string RefundException = "Refund exception: ";
        public const string VoidException = "Void exception: ";
        /// <summary>
        /// Session prefixes that pair with the StartSession and FinishSession labels below.
        /// </summary>
        public const string StartSessionException = "Start session exception: ";
        public const string FinishSessionException = "Finish session exception: ";
        /// <summary>
        /// Transaction lookup prefixes come in plain and raw pairs, as do their labels
        /// GetTransaction and GetRawTransaction.
        /// </summary>
        public const string GetLastRawTransException = "Get last raw transaction exception: ";
        public const string GetLastTransException = "Get last transaction exception: ";
        public const string GetTransException = "Get transaction exception: ";
        public const string GetTransRawException = "Get transaction raw exception: ";
        public const string CancelException = "Cancel exception: ";
        public const string PairDeviceError = "Pair device exception: ";
        public const string PingError = "Ping device exception: ";
        /// <summary>
        /// A complete phrase with no trailing ': ', unlike the prefixes around it.
        /// </summary>
        public const string GiftCardHandleException = "Exception when handling gift card";
        public const string TerminateError = "Error in terminate: ";
        /// <summary>
        /// Report prefixes for the X and Z reports; see GetXReport and GetZReport among the method
        /// names.
        /// </summary>
        public const string XReportException = "XReport Exception: ";
        public const string ZReportException = "ZReport Exception: ";
        public const string VerificationException = "Verification Exception: ";
        /// <summary>
        /// Pre-auth prefixes for creating, finalizing, updating and cancelling, in the same order
        /// as TransactionType values 4 to 7.
        /// </summary>
        public const string PreAuthException = "PreAuth Exception: ";
        public const string FinalizePreAuthException = "FinalizePreAuth Exception: ";
        public const string UpdatePreAuthException = "UpdatePreAuth Exception: ";
        public const string CancelPreAuthException = "CancelPreAuth Exception: ";
        public const string GetCardDataException = "GetCardData Exception: ";
        public const string GetCardDetailsException = "GetCardDetails Exception: ";
        public const string PurchaseOfflineException = "PurchaseOffline Exception: ";
        /// <summary>
        /// Pairing prefixes for pairing, unpairing and the paired check of IPair.
        /// </summary>
        public const string PairException = "Pair Exception: ";
        public const string UnPairException = "UnPair Exception: ";
        public const string IsPairedException = "IsPaired Exception: ";
        public const string GetPropertiesException = "GetProperties Exception: ";
        public const string SetPropertiesException = "SetProperties Exception: ";
        public const string UpdateException = "Update Exception: ";
        public const string CaptureCustomerDataException = "Capture Customer Data Exception: ";
        public const string CardReadException = "Card Read Exception: ";
        public const string SignatureCaptureException = "Signature Capture Exception: ";
        public const string SendTransactionDetailsException = "SendTransactionDetails Exception: ";
        public const string SetTransactionTypeException = "SetTransactionType Exception: ";
        /// <summary>
        /// Gift card prefixes, in the same order as the gift card texts in EFTExceptionMessages.
        /// </summary>
        public const string ActivateGiftCardException = "ActivateGiftCard Exception: ";
        public const string AddValueGiftCardException = "AddValueGiftCard Exception: ";
        public const string BalanceInquiryGiftCardException = "BalanceInquiryGiftCard Exception: ";
        public const string GiftCardCloseCardException = "GifctCadCloseCard Exception: ";
        public const string GiftCardDeactivateException = "GiftCardDeactivate Exception: ";
        /// <summary>
        /// Line item prefixes named for the AddLineItems and RemoveAllLineItems calls of
        /// ILineItemsService.
        /// </summary>
        public const string AddLineItemsException = "AddLineItems Exception: ";
        public const string RemoveAllLineItemsException = "RemoveAllLineItems Exception: ";
        /// <summary>
        /// Barcode reader prefixes named for the OverrideScanEvent, PowerOff, PowerOn and SetMode
        /// members of IBarcodeReaderService.
        /// </summary>
        public const string OverrideScanEventException = "OverrideScanEvent Exception: ";
        public const string PowerOffException = "PowerOff Exception: ";
        public const string PowerOnException = "PowerOn Exception: ";
        public const string SetModeException = "SetMode Exception: ";
        public const string DllException = "Dll cannot be found: ";

        //Info
        public const string ClientIdTooLong = "The client reference id is too long and will be shortened to {0}";
        /// <summary>
        /// Response and Request end in a newline, so any appended content starts on its own line
        /// under the heading.
        /// </summary>
        public const string Response = "Response:\n";
        public const string Request = "Request:\n";
        /// <summary>
        /// Event log prefix that ends in ': ' like the exception prefixes.
        /// </summary>
        public const string BarcodeScannedEventFired = "BarcodeScanned Event Fired: ";

        //Invoked methods
        public const string GetConnectionAsync = "GetConnectionStatusAsync()";
        /// <summary>
        /// Method-name entries spell each call as text with '()' and keep Async where the name has
        /// it; for example, Purchase is "PurchaseAsync()" while Ping is "Ping()".
        /// </summary>
        public const string PreAuth = "PreAuth()";
        public const string GetEFT = "GetEFT()";
        public const string Ping = "Ping()";
        public const string GetSettings = "GetSettings()";
        public const string PairDevice = "PairDeviceAsync()";
        public const string UnpairDevice = "UnpairDeviceAsync()";
        /// <summary>
        /// Purchase labels for plain, QR and offline purchases, with the QR void and refund labels
        /// in between.
        /// </summary>
        public const string Purchase = "PurchaseAsync()";
        public const string QRPurchase = "QRPurchaseAsync()";
        public const string QRVoid = "QRVoidAsync()";
        public const string QRRefund = "QRRefundAsync()";
        public const string PurchaseOffline = "PurchaseOfflineAsync()";
        public const string Init = "InitAsync()";
        public const string Terminate = "TerminateAsync()";
        public const string Void = "VoidAsync()";
        public const string UpdateSetting = "UpdateSetting()";
        public const string UpdateAsync = "UpdateAsync()";
        public const string Refund = "RefundAsync()";
        public const string GetTransaction = "GetTransactionAsync()";
        public const string GetRawTransaction = "GetRawTransactionAsync()";
        public const string GetLastTransaction = "GetLastTransactionAsync()";
        public const string GetLastRawTransactionData = "GetLastRawTransactionDataAsync()";
        public const string Cancel = "CancelAsync()";
        public const string StartSession = "StartSessionAsync()";
        public const string FinishSession = "FinishSessionAsync()";
        public const string IsPaired = "IsPaired()";
        /// <summary>
        /// Names the factory method of the obsolete IBarcodeReader interface.
        /// </summary>
        public const string GetBarcodeReaderService = "GetBarcodeReaderService()";
        public const string GetProperties = "GetPropertiesAsync()";
        public const string SetProperty = "SetPropertyAsync()";
        public const string GiftCardActivate = "GiftCardActivate()";
        public const string GiftCardAddValue = "GiftCardAddValue()";
        public const string GiftCardBalanceInquiry = "GiftCardBalanceInquiry()";
        public const string GiftCardCloseCard = "GiftCardCloseCard()";
        public const string GiftCardDeactivate = "GiftCardDeactivate()";
        public const string GiftCardInit = "GiftCardInit()";
        public const string OverrideScanEvent = "OverrideScanEvent()";
        /// <summary>
        /// The constant names carry a BarcodeReader suffix, but their values are simply
        /// "PowerOff()" and "PowerOn()", matching IBarcodeReaderService.
        /// </summary>
        public const string PowerOffBarcodeReader = "PowerOff()";
        public const string PowerOnBarcodeReader = "PowerOn()";
        /// <summary>
        /// Same value as GetConnectionAsync at the top of this group; either constant yields
        /// "GetConnectionStatusAsync()".
        /// </summary>
        public const string GetConnectionStatus = "GetConnectionStatusAsync()";
        public const string GetXReport = "GetXReportAsync()";
        public const string GetZReport = "GetZReportAsync()";
        public const string ProcessZReport = "ProcessZReport()";
        /// <summary>
        /// Label for IEAManagement.GetPluginFeaturesAsync, which returns InterfaceTypes values.
        /// </summary>
        public const string GetPluginFeaturesAsync = "GetPluginFeaturesAsync()";
        public const string FinalizePreAuth = "FinalizePreAuthAsync()";
        public const string UpdatePreAuth = "UpdatePreAuthAsync()";
        public const string CancelPreAuth = "CancelPreAuthAsync()";
        public const string GetCardData = "GetCardData()";
        public const string GetCardDetails = "GetCardDetails()";
        public const string Reprint = "Reprint()";
        public const string VerifySignature = "VerifySignatureAsync()";
        public const string VoiceAuthentication = "ConfirmVoiceAuthenticationAsync()";
        public const string AmountConfirmation = "ConfirmAmountAsync()";
        public const string VerifyAuthCode = "VerifyAuthCodeAsync()";
        /// <summary>
        /// Labels for IMobile's EnteringBackgroundAsync and EnteringForegroundAsync.
        /// </summary>
        public const string EnteringBackground = "EnteringBackgroundAsync()";
        public const string EnteringForeground = "EnteringForegroundAsync()";
        public const string GetPrinterService = "GetPrinterService()";
        public const string PublishProgressUpdate = "PublishProgressUpdate()";
        /// <summary>
        /// Names the IEAManagement call that supplies an ILogService.
        /// </summary>
        public const string SetLogService = "SetLogService()";
        public const string VerifyCardData = "VerifyCardDataAsync()";
        public const string GetTokenForSubscription = "GetTokenForSubscriptionAsync()";
        public const string SendTransactionDetails = "SendTransactionDetails()";
        public const string SetTransactionType = "SetTransactionType()";
        public const string SendCreditNoteDetails = "SendCreditNoteDetails()";
        public const string Verify = "VerifyAsync()";
        public const string GetToken = "GetTokenAsync()";
        public const string GetPurchaseInitiationService = "GetPurchaseInitiationService()";
        public const string GetRefundInitiationService = "GetRefundInitiationService()";
        public const string GetVoidInitiationService = "GetVoidInitiationService()";
        public const string ProcessResponse = "ProcessResponse()";
        public const string VerifyReceiptPrinting = "VerifyReceiptPrintingAsync()";
        /// <summary>
        /// ReadAsync() and CaptureCustomerDataAsync() name the calls of IReader and
        /// ICaptureCustomerData.
        /// </summary>
        public const string Read = "ReadAsync()";
        public const string CaptureCustomerData = "CaptureCustomerDataAsync()";
        public const string AddPaymentMethod = "AddPaymentMethodAsync()";
        public const string PublishUrlGenerated = "PublishUrlGenerated()";
        public const string Checkout = "Checkout()";
        public const string Settlement = "SettlementAsync()";
        public const string SignatureCapture = "SignatureCapture()";
        /// <summary>
        /// Matches the name of IStoredCredential's only method.
        /// </summary>
        public const string CreateToken = "CreateTokenAsync()";
        /// <summary>
        /// From here, entries are not method names but short status phrases for validation and ping
        /// steps.
        /// </summary>
        public const string ValidatingIPAddress = "Validating IP address";
        public const string ValidatingPort = "Validating port";
        public const string PingSuccess = "Ping Successful";
        public const string PostbackUrl = "Validating Postback URL";
        /// <summary>
        /// Ends in ': ', so plugin details written after it read as a labelled value.
        /// </summary>
        public const string PluginInfo = "Plugin: ";
    }
}
