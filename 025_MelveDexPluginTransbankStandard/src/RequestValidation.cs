/*
 * Checks a request before it reaches DAL. Each overload runs the shared base checks, which throw
 * when no DAL exists, when a supplied StaffId is malformed, or when an amount exceeds MaxAmount.
 * Refund and void requests that lack the original EFT transaction id are only logged, and they
 * still pass.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Transbank.Standard
{
    internal static class RequestValidation
    {
        /// <summary>
        /// GetAmount multiplies by 100 into an int: 21474836 × 100 = 2147483600, which is just
        /// under int.MaxValue, 2147483647.
        /// </summary>
        private const int MaxAmount = 21474836;

        private static void ValidateBaseRequest(BaseRequest request, DAL dal, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "ValidateBaseRequest()");
            if (dal == null)
            {
                pluginLogger.Log(LoggingLevel.FATAL, "DAL is null, initialization required.");
                throw new EAException(EAException.EAErrorCode.SessionInProgress, "Initialization required.");
            }

            // A missing StaffId is allowed; DAL then sends no staff id.
            if (string.IsNullOrEmpty(request.StaffId))
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Staff Id missing in request");
            }
            else
            {
                short staffId;
                // Passes when the id has at most four characters and short.TryParse accepts it:
                // "0042" passes, "12345" fails on length, and "12a" fails on parsing. This matches
                // the short.Parse that DAL later performs.
                if (request.StaffId?.Length > 4 || !short.TryParse(request.StaffId, out staffId))
                {
                    pluginLogger.Log(LoggingLevel.FATAL, "StaffID not in the correct format. Needs to be a string of numbers only, maximum length: 4.");
                    throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "StaffID not in the correct format.");
                }
            }

            CheckAmount(request.AmountBreakdown.TotalAmount, pluginLogger);
            CheckAmount(request.AmountBreakdown.TipAmount, pluginLogger);
        }

        /// <summary>
        /// Only an upper bound is checked, and the comparison is made on the decimal amount before
        /// it is converted to hundredths.
        /// </summary>
        private static void CheckAmount(decimal amount, PluginLogger pluginLogger)
        {
            if (amount > MaxAmount)
            {
                pluginLogger.Log(LoggingLevel.FATAL, $"Amount cannot exceed {MaxAmount}");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, $"Amount cannot exceed {MaxAmount}");
            }
        }

        internal static void ValidateRequest(PurchaseRequest request, DAL dal, PluginLogger pluginLogger)
        {
            ValidateBaseRequest(request, dal, pluginLogger);
        }

        internal static void ValidateRequest(RefundRequest request, DAL dal, PluginLogger pluginLogger)
        {
            ValidateBaseRequest(request, dal, pluginLogger);

            if (string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                pluginLogger.Log(LoggingLevel.FATAL, "EFTTransactionId missing in refund request");
            }
        }

        internal static void ValidateRequest(VoidRequest request, DAL dal, PluginLogger pluginLogger)
        {
            ValidateBaseRequest(request, dal, pluginLogger);

            if (string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                pluginLogger.Log(LoggingLevel.FATAL, "EFTTransactionId missing in void request");
            }
        }
    }
}
