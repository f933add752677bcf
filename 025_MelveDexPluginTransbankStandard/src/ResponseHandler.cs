/*
 * Turns a TransbankResponse from DAL into the domain TransactionResponse.
 * ProcessTransactionResponse handles a fresh exchange and takes its ids from the request.
 * ProcessLastTransactionResponse handles the result of GetLastResponse: it has no request, uses
 * the copy vouchers and rebuilds the amounts. Both fill receipts, message, masked card,
 * verification method, result code and status from the SPDHData snapshot, so SPDHData must be set.
 * The status comes from the step results and the result code from the message text.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Collections.Generic;

namespace MelveDex.Plugin.Transbank.Standard
{
  internal static class ResponseHandler
  {
    internal static TransactionResponse ProcessTransactionResponse(TransbankResponse transbankResponse, BaseRequest baseRequest, PluginLogger pluginLogger)
    {
      pluginLogger.Log(LoggingLevel.DEBUG, "ProcessTransactionResponse()");
      var transactionResponse = new TransactionResponse(baseRequest);
      transactionResponse.TransactionType = transbankResponse.TransactionType;
      transactionResponse.Ids = new TransactionIdentification
      {
        TransactionId = baseRequest.TransactionId,
        EFTTransactionId = transbankResponse.SPDHData.NumeroUnico,
        AdditionalId = transbankResponse.SPDHData.ToString()
      };
      // Each receipt is built only when the driver reported a positive line count for it;
      // otherwise it is not set here.
      if (transbankResponse.SPDHData.LineasVoucherCliente > 0)
      {
        transactionResponse.CustomerReceipt = GetReceipt(transbankResponse.SPDHData.VoucherCliente, ReceiptType.Customer, pluginLogger);
      }
      if (transbankResponse.SPDHData.LineasVoucherComercio > 0)
      {
        transactionResponse.MerchantReceipt = GetReceipt(transbankResponse.SPDHData.VoucherComercio, ReceiptType.Merchant, pluginLogger);
      }
      if (transbankResponse.SPDHData.LineasVoucherPromocion > 0)
      {
        // The promotional voucher goes into AdditionalReceipts rather than a named receipt slot.
        transactionResponse.AdditionalReceipts.Add(GetReceipt(transbankResponse.SPDHData.VoucherPromocion, ReceiptType.Additional, pluginLogger));
      }
      transactionResponse.EftMessage = transbankResponse.SPDHData.MensajeRespuesta;
      transactionResponse.CardDetails.CardIssuer = transbankResponse.SPDHData.GlosaTarjeta;
      transactionResponse.CardDetails.CardNumber = MaskCardNumber(transbankResponse.SPDHData.BinTarjeta, transbankResponse.SPDHData.UltimosDigitos);
      transactionResponse.VerificationMethod = GetVerificationMethod(transbankResponse.SPDHData.TipoLectura);
      // ResultCode is derived from the message text alone, separately from the AuthorizationStatus
      // set below.
      transactionResponse.ResultCode = GetResultCode(transbankResponse.SPDHData.MensajeRespuesta);
      // Approved requires ReadCardResult and ProcessTransactionResult to both be 0. Otherwise the
      // case-sensitive Contains marks a message holding lowercase "cancel" as Cancelled, and any
      // other failure is Declined.
      if (transbankResponse.ReadCardResult == 0 && transbankResponse.ProcessTransactionResult == 0)
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
      }
      else if (transbankResponse.SPDHData.MensajeRespuesta.Contains("cancel"))
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
      }
      else
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
      }
      return transactionResponse;
    }

    internal static TransactionResponse ProcessLastTransactionResponse(TransbankResponse transbankResponse, PluginLogger pluginLogger)
    {
      pluginLogger.Log(LoggingLevel.DEBUG, "ProcessLastTransactionResponse()");
      // Built without a request, so Ids carries no TransactionId.
      var transactionResponse = new TransactionResponse();
      transactionResponse.TransactionType = transbankResponse.TransactionType;
      transactionResponse.Ids = new TransactionIdentification
      {
        EFTTransactionId = transbankResponse.SPDHData.NumeroUnico,
        AdditionalId = transbankResponse.SPDHData.ToString()
      };
      // Uses the CopiaVoucher lines and counts instead of the original voucher fields.
      if (transbankResponse.SPDHData.LineasCopiaVoucherCliente > 0)
      {
        transactionResponse.CustomerReceipt = GetReceipt(transbankResponse.SPDHData.CopiaVoucherCliente, ReceiptType.Customer, pluginLogger);
      }
      if (transbankResponse.SPDHData.LineasCopiaVoucherComercio > 0)
      {
        transactionResponse.MerchantReceipt = GetReceipt(transbankResponse.SPDHData.CopiaVoucherComercio, ReceiptType.Merchant, pluginLogger);
      }
      if (transbankResponse.SPDHData.LineasVoucherPromocion > 0)
      {
        transactionResponse.AdditionalReceipts.Add(GetReceipt(transbankResponse.SPDHData.VoucherPromocion, ReceiptType.Additional, pluginLogger));
      }
      // Adds the tip back to the transaction amount, reversing the split DAL makes for purchases:
      // 1100 + 150 gives a TotalAmount of 1250, in whatever units SPDHData holds.
      transactionResponse.AmountBreakdown.TotalAmount = transbankResponse.SPDHData.MontoTransaccion + transbankResponse.SPDHData.MontoPropina;
      transactionResponse.AmountBreakdown.TipAmount = transbankResponse.SPDHData.MontoPropina;
      transactionResponse.EftMessage = transbankResponse.SPDHData.MensajeRespuesta;
      transactionResponse.CardDetails.CardIssuer = transbankResponse.SPDHData.GlosaTarjeta;
      transactionResponse.CardDetails.CardNumber = MaskCardNumber(transbankResponse.SPDHData.BinTarjeta, transbankResponse.SPDHData.UltimosDigitos);
      transactionResponse.VerificationMethod = GetVerificationMethod(transbankResponse.SPDHData.TipoLectura);
      transactionResponse.ResultCode = GetResultCode(transbankResponse.SPDHData.MensajeRespuesta);
      // The results are those of the last exchange, which DAL keeps.
      if (transbankResponse.ReadCardResult == 0 && transbankResponse.ProcessTransactionResult == 0)
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
      }
      else if (transbankResponse.SPDHData.MensajeRespuesta.Contains("cancel"))
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
      }
      else
      {
        transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
      }
      return transactionResponse;
    }

    /// <summary>
    /// Lowercases the message and returns Error when it contains "error", "cancel" or any other
    /// listed phrase. Anything else returns Success, an empty message included, while a null
    /// message throws on ToLower.
    /// </summary>
    private static ResultCode GetResultCode(string mensajeRespuesta)
    {
      // Returns a valid ResultCode for a TransactionResponse

      string message = mensajeRespuesta.ToLower();
      if (message.Contains("error") ||
          message.Contains("la transaccion no permite reversa") ||
          message.Contains("no coincida con la tarjeta de primer") ||
          message.Contains("tarjeta no permitida para el modo seleccionado") ||
          message.Contains("si existe elimina contexto del disco") ||
          message.Contains("operacion rechazada por el pinpad") ||
          message.Contains("reversa pendiente de envio") ||
          message.Contains("venta no existe") ||
          message.Contains("cancel") ||
          message.Contains("tarjeta invalida") ||
          message.Contains("monto anulacion no valido")
          )
      {
        return ResultCode.Error;
      }
      return ResultCode.Success;
    }

    /// <summary>
    /// Adds one ReceiptLine per string, in list order, and logs the full receipt text; a null list
    /// throws in the foreach.
    /// </summary>
    internal static Receipt GetReceipt(List<string> receiptLines, ReceiptType receiptType, PluginLogger pluginLogger)
    {
      var receipt = new Receipt(receiptType);
      foreach (var line in receiptLines)
      {
        receipt.Lines.Add(new ReceiptLine { Line = line });
      }
      pluginLogger.Log(LoggingLevel.INFO, $"{receiptType} receipt:\n{receipt.GetReceiptText()}");
      return receipt;
    }

    /// <summary>
    /// "00", "01" and "02" each map to their own method; "03", "04", any unlisted code and null all
    /// reach the default, CTL.
    /// </summary>
    private static EFTVerificationMethod GetVerificationMethod(string tipoLectura)
    {
      // Returns a valid EFTVerificationMethod for a TransactionResponse

      switch (tipoLectura)
      {
        case "00": // Manual
          return EFTVerificationMethod.CNP;
        case "01": // tarjeta de banda magnetica
          return EFTVerificationMethod.MagneticStripe;
        case "02": // tarjeta de chip
          return EFTVerificationMethod.OnlinePIN;
        case "03": // pasiva
        case "04": // contactless
        default:
          return EFTVerificationMethod.CTL;
      }
    }

    /// <summary>
    /// Joins the two parts with six asterisks, so "123456" and "7890" give "123456******7890". If
    /// either part is null or empty, the result is an empty string rather than a partial mask.
    /// </summary>
    private static string MaskCardNumber(string firstSixDigits, string lastFourDigits)
    {
      var maskedString = string.Empty;
      if (!string.IsNullOrEmpty(firstSixDigits) && !string.IsNullOrEmpty(lastFourDigits))
      {
          maskedString = $"{firstSixDigits}******{lastFourDigits}";
      }
      return maskedString;
    }
  }
}
