/*
 * Rejects purchase requests that carry amounts or a token this terminal integration does not
 * accept, throwing an EFTArgumentException that names the offending field.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Nets.Baxi
{
    internal class Validation
    {
        #region Validate Request
        internal void ValidatePurchaseRequest(PurchaseRequest request)
        {
            // Checks run in a fixed order and stop at the first failure, e.g. tip 0 and tax 5
            // fails on TaxAmount and surcharge is never checked. Zero or negative amounts pass,
            // and AmountBreakdown must not be null.
            if (request.AmountBreakdown.TipAmount > 0m)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TipAmount, "Tips are not supported in Nets Baxi requests. To use tips, configure the terminal to allow tips and use the terminal to handle tips.");
            }
            else if (request.AmountBreakdown.TaxAmount > 0m)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TaxAmount, "Tax amount is not supported in Nets Baxi.");
            }
            else if (request.AmountBreakdown.SurchargeAmount > 0m)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.SurchargeAmount, "Surcharge is not supported in Nets Baxi.");
            }
            else if (request.AmountBreakdown.PointAmount > 0m)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.PointAmount, "Points are not supported in Nets Baxi.");
            }
            else if (!string.IsNullOrEmpty(request.Token))
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.Token, "Tokens are not supported in Nets Baxi.");
            }
        }
        #endregion
    }
}
