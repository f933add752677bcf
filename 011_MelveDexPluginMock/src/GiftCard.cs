/*
 * Simulates gift card operations: each request-based method logs a TRACE line, waits the
 * configured delay, then returns a fixed successful response. The process, transaction and masked
 * card values are the same constants in every response. Amounts are either copied from the
 * request's AmountBreakdown or fixed at 5.00 and 0.00, depending on the operation. The amount-only
 * and parameterless overloads throw UnsupportedOperation straight away.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;

namespace MelveDex.Plugin.Mock {
  using Domain = MelveDex.Domain.EFT;
  using static MelveDex.Domain.EFT.EFTException.EFTErrorCode;
  public class GiftCard : Domain.IGiftCardService {

    /// <summary>
    /// Delay in milliseconds passed to Task.Delay on every call. Per that library, -1 waits forever
    /// and other negative values throw ArgumentOutOfRangeException.
    /// </summary>
    private int delayTime { get; set; }

    private readonly PluginLogger pluginLogger;


    /// <summary>
    /// Internal, so instances are built only inside this assembly. The delay and logger are fixed
    /// for the life of the object.
    /// </summary>
    internal GiftCard(int delayTime, PluginLogger pluginLogger) {
      this.delayTime = delayTime;
      this.pluginLogger = pluginLogger;
    }

    /// <summary>
    /// Both ApprovedAmount and AvailableAmount echo the request's TotalAmount; a 20.00 request
    /// reports 20.00 approved and 20.00 available. AmountBreakdown must be non-null, or reading it
    /// throws NullReferenceException after the delay.
    /// </summary>
    public async Task<Domain.GiftCardResponse> ActivateAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Activate gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "CAPTURED",
        ProcessResult = Domain.GiftCardResultCode.Approved,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard,
        MaskedCardNumber = "600649******9147",
        ApprovedAmount = giftCardRequest.AmountBreakdown.TotalAmount,
        AvailableAmount = giftCardRequest.AmountBreakdown.TotalAmount,
        CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode
      };
      return response;
    }

    /// <summary>
    /// AvailableAmount is the requested TotalAmount plus 5.00, so adding 20.00 reports 25.00
    /// available and 20.00 approved.
    /// </summary>
    public async Task<Domain.GiftCardResponse> AddValueAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Add value to gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "TRANSACTION APPROVED",
        ProcessResult = Domain.GiftCardResultCode.Approved,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard,
        MaskedCardNumber = "600649******9147",
        ApprovedAmount = giftCardRequest.AmountBreakdown.TotalAmount,
        AvailableAmount = giftCardRequest.AmountBreakdown.TotalAmount + 5.00m,
        CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode
      };
      return response;
    }

    /// <summary>
    /// Reads only CurrencyCode from the request. The balance is always 5.00 whatever amount is
    /// sent, and ApprovedAmount is left unset.
    /// </summary>
    public async Task<Domain.GiftCardResponse> BalanceInquiryAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Check balance on gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "COMPLETED",
        ProcessResult = Domain.GiftCardResultCode.Completed,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard,
        MaskedCardNumber = "600649******9147",
        AvailableAmount = 5.00m,
        CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode
      };
      return response;
    }

    /// <summary>
    /// Reports a fixed 5.00 approved and 0.00 left, with a Captured result, regardless of the
    /// requested amount.
    /// </summary>
    public async Task<Domain.GiftCardResponse> CloseCardAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Close gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "TRANSACTION APPROVED",
        ProcessResult = Domain.GiftCardResultCode.Captured,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard,
        MaskedCardNumber = "600649******9147",
        ApprovedAmount = 5.00m,
        AvailableAmount = 0.00m,
        CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode
      };
      return response;
    }

    /// <summary>
    /// Reports a Voided result with fixed amounts of 5.00 approved and 5.00 available.
    /// </summary>
    public async Task<Domain.GiftCardResponse> DeactivateAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Deactivate gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "DEACTIVATED",
        ProcessResult = Domain.GiftCardResultCode.Voided,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard,
        MaskedCardNumber = "600649******9147",
        ApprovedAmount = 5.00m,
        AvailableAmount = 5.00m,
        CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode
      };
      return response;
    }

    /// <summary>
    /// Never reads the request, so it needs no AmountBreakdown. The response carries no amounts,
    /// currency or masked card number.
    /// </summary>
    public async Task<Domain.GiftCardResponse> InitializeAsync(Domain.GiftCardRequest giftCardRequest) {
      this.pluginLogger.Log(LoggingLevel.TRACE, "Initialize gift card");
      await Task.Delay(this.delayTime);
      var response = new Domain.GiftCardResponse {
        GiftCardMessage = "INITIALIZED",
        ProcessResult = Domain.GiftCardResultCode.Completed,
        ResultCode = Domain.ResultCode.Success,
        ProcessId = "19",
        PWCTransactionId = "269230",
        GiftCardTransactionId = "141",
        TenderType = Domain.TenderType.GiftCard
      };
      return response;
    }

    #region Obsolete Functions
    /// <summary>
    /// These overloads are not async, so the exception is thrown at the call itself rather than
    /// stored in a returned task. Callers awaiting the result see it before any await completes.
    /// </summary>
    public Task<Domain.GiftCardResponse> ActivateAsync(decimal amount) {
      throw new Domain.EFTException(UnsupportedOperation, "Function is obsolete. Please use ActivateAsync(GiftCardRequest)");
    }

    public Task<Domain.GiftCardResponse> AddValueAsync(decimal amount) {
      throw new Domain.EFTException(UnsupportedOperation, "Function is obsolete. Please use AddValueAsync(GiftCardRequest)");
    }

    public Task<Domain.GiftCardResponse> BalanceInquiryAsync() {
      throw new Domain.EFTException(UnsupportedOperation, "Function is obsolete. Please use BalanceInquiryAsync(GiftCardRequest)");
    }

    public Task<Domain.GiftCardResponse> CloseCardAsync() {
      throw new Domain.EFTException(UnsupportedOperation, "Function is obsolete. Please use CloseCardAsync(GiftCardRequest)");
    }

    public Task<Domain.GiftCardResponse> DeactivateAsync() {
      throw new Domain.EFTException(UnsupportedOperation, "Function is obsolete. Please use DeactivateAsync(GiftCardRequest)");
    }
    #endregion

  }
}
