/*
 * Checks purchase and void requests before any message is built, logging each problem and throwing
 * when the request cannot be sent. Both overloads first run the shared base check, which requires
 * a DAL and a staff id of at most 10 characters. Purchases then cap the total, tax and tip at what
 * a 12-digit field can hold. Voids require the original EFT transaction id, while a missing
 * merchant order id or a nonzero total only logs a warning.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using static MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.Redeban
{
    internal static class RequestValidation
    {
        private static void ValidateBaseRequest(BaseRequest request, DAL dal, PluginLogger logger)
        {
            logger.Log(INFO, "ValidateBaseRequest");

            // Runs before the staff-id checks, so a null DAL always throws, even for an otherwise
            // valid request.
            if (dal == null)
            {
                logger.Log(ERROR, "DAL is null, intialization required.");
                throw new EAException(EAException.EAErrorCode.SessionInProgress, "Debe inicializar la integración con Redeban, reinicie la Caja Registradora.");
            }

            // A missing staff id only logs a warning. The early return skips the length check, and
            // the empty id is still placed in field 33.
            if (string.IsNullOrEmpty(request.StaffId))
            {
                logger.Log(WARNING, "Falta el ID Cajero en la solicitud.");
                return;
            }
            // The limit matches the 10-character width of field 33.
            if (request.StaffId?.Length > 10)
            {
                logger.Log(ERROR, "El ID Cajero no tiene un formato correcto. Needs to be a string of maximum length: 10.");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "El ID Cajero no tiene un formato correcto.");
            }
        }

        private static void CheckAmount(decimal amount, string amountFieldName, PluginLogger logger)
        {
            // The largest value that fits in a 12-character amount field. 999,999,999,999 passes,
            // and 1,000,000,000,000 throws.
            const decimal MAX_AMOUNT = 999_999_999_999;
            if (amount > MAX_AMOUNT)
            {
                logger.Log(ERROR, $"{amountFieldName} no puede ser mayor que {MAX_AMOUNT}.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, $"{amountFieldName} no puede ser mayor que {MAX_AMOUNT}.");
            }
        }

        internal static void ValidateRequest(PurchaseRequest request, DAL dal, PluginLogger logger)
        {
            ValidateBaseRequest(request, dal, logger);
            // The second argument is only the label used in the log and exception text.
            CheckAmount(request.AmountBreakdown.TotalAmount, "Total", logger);
            CheckAmount(request.AmountBreakdown.TaxAmount, "IVA", logger);
            CheckAmount(request.AmountBreakdown.TipAmount, "Tip", logger);
        }

        internal static void ValidateRequest(VoidRequest request, DAL dal, PluginLogger logger)
        {
            ValidateBaseRequest(request, dal, logger);
            // The null-conditional makes a null OriginalIds count as empty, so it throws here.
            if (string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                logger.Log(ERROR, "El campo Original EFTTransactionID está vacío en la solicitud, pero es obligatorio en anulaciones.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId, "El campo Original EFTTransactionID está vacío en la solicitud, pero es obligatorio en anulaciones.");
            }
            // Only warns, because FormatReceipt later turns a null receipt into an empty string.
            if (string.IsNullOrEmpty(request.OriginalIds?.MerchantOrderId))
            {
                logger.Log(WARNING,
                    "El campo Original MerchantOrderID está vacío en la solicitud, pero es obligatorio en anulaciones. Será reemplezado por una string vacía.");
            }
            // Only warns, because the void message carries no amount field.
            if (request.AmountBreakdown.TotalAmount != decimal.Zero)
            {
                logger.Log(WARNING, $"Total Amount ({request.AmountBreakdown.TotalAmount}) will be ignored.");
            }
        }
    }
}
