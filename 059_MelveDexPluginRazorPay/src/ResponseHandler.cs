/*
 * Maps parsed payment-service replies onto the domain's TransactionResponse and ReportResponse.
 * Each transaction method fills in the result code, authorization status, amounts, ids and card
 * details from the reply. It then parses the customer and merchant receipts, passing the line
 * width from settings and a print-required flag computed from the response filled so far. Private
 * helpers turn service strings into authorization status, tender type, card issuer and transaction
 * type.
 */
namespace MelveDex.Plugin.RazorPay;

using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay.Models;
using MelveDex.Plugin.RazorPay.Models.Responses;
using MelveDex.Plugin.RazorPay.Services.ReceiptParserService;
using System;

internal class ResponseHandler : IResponseHandler
{
    private readonly ISettingsService _settingsService;
    private readonly IPluginLogger _pluginLogger;
    private readonly IReceiptParsingService _receiptParsingService;

    public ResponseHandler(
        IReceiptParsingService receiptParserService,
        ISettingsService settingsService,
        IPluginLogger pluginLogger)
    {
        _settingsService = settingsService;
        _pluginLogger = pluginLogger;
        _receiptParsingService = receiptParserService;
    }

    /// <summary>
    /// The reply must be non-null, because its MessageCode is read directly.
    /// </summary>
    public TransactionResponse ProcessPurchaseResponse(RazorStatusResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, PurchaseRequest purchaseRequest)
    {
        var transactionResponse = new TransactionResponse(purchaseRequest);

        // These four codes count as a completed call with a cancelled authorization, including a
        // device still at P2P_DEVICE_SENT when polling stopped. The early return leaves amounts,
        // ids, card details and receipts unset.
        if (response.MessageCode == "P2P_DEVICE_CANCELED" || response.MessageCode == "P2P_DEVICE_CANCELED_FROM_EXTERNAL_SYSTEM" || response.MessageCode == "P2P_STATUS_IN_CANCELED_FROM_EXTERNAL_SYSTEM" || response.MessageCode == "P2P_DEVICE_SENT")
        {
            transactionResponse.ResultCode = ResultCode.Success;
            transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
            transactionResponse.EftMessage = response.Status;
            return transactionResponse;
        }

        // ResultCode follows the reply's Success flag, while authorization comes from the Status
        // text, so a successful call can still carry a declined status.
        transactionResponse.ResultCode = response.Success ? ResultCode.Success : ResultCode.Error;
        transactionResponse.AuthorizationStatus = GetAuthStatus(response?.Status);
        transactionResponse.TenderType = GetTenderType(response.PaymentCardType, response.PaymentMode);

        transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.CurrencyCode);
        transactionResponse.AmountBreakdown.TotalAmount = response.TotalAmount;
        // Tip is the charged total minus the original amount. A total of 110.00 with an original
        // of 100.00 gives a tip of 10.00, and equal amounts give zero.
        transactionResponse.AmountBreakdown.TipAmount = response.TotalAmount - response.AmountOriginal;
        transactionResponse.AmountBreakdown.CashbackAmount = response.AmountCashBack;

        // The transaction id comes from the purchase request here. Refund, void and
        // last-transaction take it from the reply's ExternalRefNumber instead.
        transactionResponse.Ids.TransactionId = purchaseRequest.TransactionId;
        transactionResponse.Ids.EFTTransactionId = response.TxnId;
        transactionResponse.Ids.BatchNumber = response.BatchNumber;
        transactionResponse.Ids.AuthCode = response.AuthCode;
        transactionResponse.Ids.MerchantOrderId = response.OrderNumber;
        transactionResponse.Ids.TransactionDateTime = response.ReadableChargeSlipDate;

        transactionResponse.CardDetails.CardNumber = response.FormattedPan;
        transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.PaymentCardBrand, response.PaymentMode);
        transactionResponse.CardDetails.CardIssuerId = response.CardType;

        transactionResponse.EftMessage = response.Status;

        // The receipt calls come last because the print-required checks read the response fields
        // set above. Moving them earlier would evaluate a half-filled response.
        transactionResponse.CustomerReceipt = _receiptParsingService.ParseReceipt(customerReceiptResponse, ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
        transactionResponse.MerchantReceipt = _receiptParsingService.ParseReceipt(merchantReceiptResponse, ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

        return transactionResponse;
    }

    /// <summary>
    /// Same steps as a purchase, without the cancellation shortcut, tip, cashback, tender type or
    /// order number.
    /// </summary>
    public TransactionResponse ProcessRefundResponse(RazorRefundResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, RefundRequest refundRequest)
    {
        var transactionResponse = new TransactionResponse(refundRequest);

        transactionResponse.ResultCode = response.Success ? ResultCode.Success : ResultCode.Error;
        transactionResponse.AuthorizationStatus = GetAuthStatus(response.Status);

        transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.CurrencyCode);
        transactionResponse.AmountBreakdown.TotalAmount = response.Amount;

        transactionResponse.Ids.TransactionId = response.ExternalRefNumber;
        transactionResponse.Ids.EFTTransactionId = response.TxnId;
        transactionResponse.Ids.BatchNumber = response.BatchNumber;
        transactionResponse.Ids.AuthCode = response.AuthCode;
        transactionResponse.Ids.TransactionDateTime = response.ReadableChargeSlipDate;

        transactionResponse.CardDetails.CardNumber = response.FormattedPan;
        transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.PaymentCardBrand, response.PaymentMode);

        transactionResponse.EftMessage = response.Status;

        transactionResponse.CustomerReceipt = _receiptParsingService.ParseReceipt(customerReceiptResponse, ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
        transactionResponse.MerchantReceipt = _receiptParsingService.ParseReceipt(merchantReceiptResponse, ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

        return transactionResponse;
    }

    /// <summary>
    /// Matches refund mapping apart from the reply type and the request stored in the response.
    /// </summary>
    public TransactionResponse ProcessVoidResponse(RazorVoidResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, VoidRequest voidRequest)
    {
        var transactionResponse = new TransactionResponse(voidRequest);

        transactionResponse.ResultCode = response.Success ? ResultCode.Success : ResultCode.Error;
        transactionResponse.AuthorizationStatus = GetAuthStatus(response.Status);

        transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.CurrencyCode);
        transactionResponse.AmountBreakdown.TotalAmount = response.Amount;

        transactionResponse.Ids.TransactionId = response.ExternalRefNumber;
        transactionResponse.Ids.EFTTransactionId = response.TxnId;
        transactionResponse.Ids.BatchNumber = response.BatchNumber;
        transactionResponse.Ids.AuthCode = response.AuthCode;
        transactionResponse.Ids.TransactionDateTime = response.ReadableChargeSlipDate;

        transactionResponse.CardDetails.CardNumber = response.FormattedPan;
        transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.PaymentCardBrand, response.PaymentMode);

        transactionResponse.EftMessage = response.Status;

        transactionResponse.CustomerReceipt = _receiptParsingService.ParseReceipt(customerReceiptResponse, ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
        transactionResponse.MerchantReceipt = _receiptParsingService.ParseReceipt(merchantReceiptResponse, ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

        return transactionResponse;
    }

    /// <summary>
    /// The response is built without a request, so the transaction type is recovered from the vault
    /// record.
    /// </summary>
    public TransactionResponse ProcessGetLastTransactionResponse(RazorGetLastTransResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, RecoveryTransactionData recoveryTransactionData)
    {
        var transactionResponse = new TransactionResponse();

        transactionResponse.ResultCode = response.Success ? ResultCode.Success : ResultCode.Error;
        transactionResponse.AuthorizationStatus = GetAuthStatus(response.Status);
        // The vault stores names such as "Purchase" from TransactionType.ToString(). Uppercasing
        // gives "PURCHASE", which maps back to Purchase.
        transactionResponse.TransactionType = GetTransactionType(recoveryTransactionData.TransactionType);

        transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.CurrencyCode);
        transactionResponse.AmountBreakdown.TotalAmount = response.Amount;

        transactionResponse.Ids.TransactionId = response.ExternalRefNumber;
        transactionResponse.Ids.EFTTransactionId = response.TxnId;
        transactionResponse.Ids.BatchNumber = response.BatchNumber;
        transactionResponse.Ids.AuthCode = response.AuthCode;
        transactionResponse.Ids.TransactionDateTime = response.ReadableChargeSlipDate;

        transactionResponse.CardDetails.CardNumber = response.FormattedPan;
        transactionResponse.CardDetails.CardIssuer = GetCardIssuer(response.PaymentCardBrand, response.PaymentMode);

        // As in the other methods, receipts are parsed after all fields are set because the print
        // checks read them.
        transactionResponse.CustomerReceipt = _receiptParsingService.ParseReceipt(customerReceiptResponse, ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));
        transactionResponse.MerchantReceipt = _receiptParsingService.ParseReceipt(merchantReceiptResponse, ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse), _settingsService.GetValueInt(SettingType.ReceiptLineWidth));

        return transactionResponse;
    }

    /// <summary>
    /// Wraps the parsed Z report receipt, formatted to the configured line width, in a new
    /// ReportResponse.
    /// </summary>
    public ReportResponse ProcessReportResponse(RazorReportResponse response)
    {
        return new ReportResponse
        {
            Receipt = _receiptParsingService.ParseReportReceipt(response, ReceiptType.ZReport, _settingsService.GetValueInt(SettingType.ReceiptLineWidth))
        };
    }

    /// <summary>
    /// Uses an exact, case-sensitive match: "AUTHORIZED", "REFUNDED" and "VOIDED" approve. Any
    /// other text declines, including lowercase variants and null.
    /// </summary>
    private AuthorizationStatus GetAuthStatus(string status)
    {
        if (status == "AUTHORIZED" || status == "REFUNDED" || status == "VOIDED")
            return AuthorizationStatus.Approved;
        else
            return AuthorizationStatus.Declined;
    }

    /// <summary>
    /// The payment mode is checked first, so a UPI payment gives QR whatever the card type.
    /// Otherwise "credit" or "Debit" match case-insensitively, and anything else is Unknown. Both
    /// arguments must be non-null, since ToUpper is called on them.
    /// </summary>
    private TenderType GetTenderType(string paymentCardType, string paymentType)
    {
        if (paymentType.ToUpper() == "UPI")
            return TenderType.QR;

        switch (paymentCardType.ToUpper())
        {
            case "CREDIT":
                return TenderType.Credit;
            case "DEBIT":
                return TenderType.Debit;
            default:
                return TenderType.Unknown;
        }
    }

    /// <summary>
    /// Same UPI rule as GetTenderType. For other modes the brand passes through unchanged,
    /// including null. paymentType must be non-null.
    /// </summary>
    private string GetCardIssuer(string paymentCardBrand, string paymentType)
    {
        if (paymentType.ToUpper() == "UPI")
            return "QR";

        return paymentCardBrand;
    }

    /// <summary>
    /// Matching is case-insensitive. An empty stored type, as returned when no transaction was
    /// saved, falls to Unknown. txnType must be non-null.
    /// </summary>
    private TransactionType GetTransactionType(string txnType)
    {
        switch (txnType.ToUpper())
        {
            case "PURCHASE":
                return TransactionType.Purchase;
            case "REFUND":
                return TransactionType.Refund;
            case "VOID":
                return TransactionType.Void;
            default:
                return TransactionType.Unknown;
        }
    }
}
