namespace MelveDex.Plugin.Tellador
{
    using TelreVia.Models;
    using TelreVia.Utilities;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using MelveDex.Core;

    /// <summary>
    /// Provides methods for constructing Tellador API and payment request objects based on application settings.
    /// </summary>
    /// <remarks>This class centralizes the creation of requests for various Tellador operations, ensuring
    /// consistency in how parameters are applied across purchase, inquiry, refund, or void transactions. All request
    /// methods use configuration values from the provided ISettingsService instance. Request objects returned by this
    /// class are suitable for direct use with Tellador APIs and payment workflows.</remarks>
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Credentials and the receipt flag are read again from settings on every request, so a
        /// change to the settings applies to the next request without rebuilding this handler.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Initializes a new instance of the RequestHandler class with the specified settings service.
        /// </summary>
        /// <param name="settingsService">The settings service used to retrieve configuration values for request handling. Cannot be null.</param>
        public RequestHandler(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Creates a Tellador purchase request using the configured settings and transaction details.
        /// </summary>
        /// <remarks>The returned request is configured to auto-confirm the invoice and display the related
        /// invoice.</remarks>
        /// <param name="request">The purchase request containing transaction information, including amount breakdown and transaction ID.</param>
        /// <returns>A TelladorRequest object populated with the necessary fields to initiate a purchase transaction.</returns>
        public TelladorRequest CreatePurchaseRequest(PurchaseRequest request)
        {
            // This first instance is replaced right away by the initializer below and is never
            // used.
            TelladorRequest purchaseRequest = new TelladorRequest();
            purchaseRequest = new TelladorRequest
            {
                Amount = decimal.ToDouble(request.AmountBreakdown.TotalAmount),
                Currency = request.AmountBreakdown.CurrencyCode.ToString(),
                DisplayInvoice = true,
                OrderId = request.TransactionId,
                Username = _settingsService.GetValueString(SettingType.UserName),
                Password = _settingsService.GetValueString(SettingType.Password),                
                Receipt = _settingsService.GetValueBool(SettingType.ReceiptAutoPrint),
                AutoConfirm = true
            };
            return purchaseRequest;
        }

        /// <summary>
        /// Creates a refund request for a Tellador transaction using the specified amount breakdown, original transaction
        /// identification, and configured settings.
        /// </summary>
        /// <remarks>The returned request is suitable for initiating a refund operation with Tellador. Ensure that the
        /// configuration settings are valid and the original transaction ID corresponds to a previously completed
        /// Tellador transaction.</remarks>
        /// <param name="request">An object containing the total refund amount, currency code, and original transaction identification details.</param>
        /// <returns>A TelladorRequest object representing the refund request, populated with the refund amount, currency, original transaction identifier, and automatic confirmation settings.</returns>
        public TelladorRequest CreateRefundRequest(RefundRequest request)
        {
            TelladorRequest refundRequest = new TelladorRequest();
            // A refund is tied to the original payment through its Tellador reference; its own
            // transaction id is sent as the order id, which a last-transaction lookup asks for.
            refundRequest = new TelladorRequest
            {
                Amount = decimal.ToDouble(request.AmountBreakdown.TotalAmount),
                Currency = request.AmountBreakdown.CurrencyCode.ToString(),
                DisplayInvoice = true,
                Fcrn = request.OriginalIds.EFTTransactionId,
                OrderId = request.TransactionId,
                Username = _settingsService.GetValueString(SettingType.UserName),
                Password = _settingsService.GetValueString(SettingType.Password),                
                Receipt = _settingsService.GetValueBool(SettingType.ReceiptAutoPrint),
                AutoConfirm = true,
            };

            return refundRequest;

        }

        /// <summary>
        /// Creates and populates a Tellador void request object using the specified void request and the configured
        /// settings.
        /// </summary>
        /// <param name="request">The void request containing transaction identifiers and related details.</param>
        /// <returns>A TelladorRequest object configured for the void transaction.</returns>
        public TelladorRequest CreateVoidRequest(VoidRequest request)
        {

            // A void carries no amount or currency, so it relies only on the original Tellador
            // reference to identify the payment.
            TelladorRequest voidRequest = new TelladorRequest
            {
                Username = _settingsService.GetValueString(SettingType.UserName),
                Password = _settingsService.GetValueString(SettingType.Password),                
                Receipt = _settingsService.GetValueBool(SettingType.ReceiptAutoPrint),
                OrderId = request.TransactionId,
                Fcrn = request.OriginalIds.EFTTransactionId,
                DisplayInvoice = true,
                AutoConfirm = true
            };
            return voidRequest;
        }

        /// <summary>
        /// Creates a Tellador request object for retrieving the last transaction using the specified transaction and order
        /// identifiers.
        /// </summary>
        /// <param name="transactionId">The unique identifier for the transaction to query. This value is used to retrieve the specific transaction
        /// details.</param>
        /// <param name="orderId">The order identifier associated with the transaction. Used to correlate the request with a specific order.</param>
        /// <returns>A TelladorRequest object configured to retrieve the last transaction for the specified identifiers.</returns>
        public TelladorRequest CreateGetLastTransactionRequest(string transactionId, string orderId)
        {
            // Both identifiers are passed through as given; AutoConfirm is not set here, unlike
            // purchase, refund and void.
            TelladorRequest telladorRequest = new TelladorRequest
            {
                Username = _settingsService.GetValueString(SettingType.UserName),
                Password = _settingsService.GetValueString(SettingType.Password),                
                Receipt = _settingsService.GetValueBool(SettingType.ReceiptAutoPrint),
                DisplayInvoice = true,
                Fcrn = transactionId,
                OrderId = orderId

            };
            return telladorRequest;
        }


        /// <summary>
        /// Creates a Tellador request object for retrieving transaction details using the specified transaction
        /// identification and the configured settings.
        /// </summary>
        /// <param name="transactionIdentification">An object containing the electronic funds transfer transaction identifier used to locate the transaction.</param>
        /// <returns>A TelladorRequest object populated with transaction identification and configuration parameters.</returns>
        public TelladorRequest CreateGetTransactionRequest(TransactionIdentification transactionIdentification)
        {
            // The POS transaction id, when given, is sent as the order id (the SDK then looks up by
            // it), else the Tellador reference; DisplayInvoice and AutoConfirm keep their model defaults.
            TelladorRequest telladorRequest = new TelladorRequest
            {
                Username = _settingsService.GetValueString(SettingType.UserName),
                Password = _settingsService.GetValueString(SettingType.Password),                
                Receipt = _settingsService.GetValueBool(SettingType.ReceiptAutoPrint),
                OrderId = transactionIdentification.TransactionId.NotBlankValue(),
                Fcrn = transactionIdentification.EFTTransactionId
            };
            return telladorRequest;
        }

    }
}
