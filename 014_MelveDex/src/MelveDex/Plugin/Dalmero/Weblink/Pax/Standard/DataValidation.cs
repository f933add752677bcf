/*
 * Checks purchase, refund and void requests against the fields this integration accepts, and
 * throws EFTArgumentException at the first one it rejects. Other request types pass through
 * unchecked. Voids are also tied to the sale id kept in the key-value store.
 */
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Dalmero.Weblink.PAX.Standard.Com;
using Dalmero.Weblink.PAX.Standard.Com.Model;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard {
    internal static class DataValidation {
        /// <summary>
        /// The three type tests are separate ifs, not else-ifs, so a request whose type derives
        /// from more than one checked class would run each matching block. Returning normally means
        /// every check passed.
        /// </summary>
        internal static void VerifyRequestData(BaseRequest request, KeyValueStoreService keyValueStoreService) {
            // Purchase: a total is required, tax, surcharge and point amounts are checked as not
            // included, and both a token and a QR code are refused.
            if (request is PurchaseRequest) {
                AmountService.ValidateIsMissing(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.TaxAmount, request.AmountBreakdown.TaxAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, request.AmountBreakdown.SurchargeAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.PointAmount, request.AmountBreakdown.PointAmount);
                if (!string.IsNullOrEmpty(request.Token))
                {
                    throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.Token, "Tokens are not supported.");
                }
                if (!string.IsNullOrEmpty(((PurchaseRequest)request).QRCode))
                {
                    throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.Token, "QR codes are not supported.");
                }
            }
            if (request is RefundRequest) {
                AmountService.ValidateIsMissing(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.TaxAmount, request.AmountBreakdown.TaxAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, request.AmountBreakdown.SurchargeAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.PointAmount, request.AmountBreakdown.PointAmount);
                if (!string.IsNullOrEmpty(request.Token))
                {
                    throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.Token, "Tokens are not supported.");
                }
            }
            // Voids skip the total-amount check, so they get only the breakdown checks, the token
            // check and the id match below.
            if (request is VoidRequest) {
                AmountService.ValidateAmountNotIncluded(ParamName.TaxAmount, request.AmountBreakdown.TaxAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, request.AmountBreakdown.SurchargeAmount);
                AmountService.ValidateAmountNotIncluded(ParamName.PointAmount, request.AmountBreakdown.PointAmount);
                if (!string.IsNullOrEmpty(request.Token))
                {
                    throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.Token, "Tokens are not supported.");
                }
                // Only the last sale can be voided. The request's original EFTTransactionId must
                // equal the SaleId read from the key-value store by ordinal, case-sensitive string
                // comparison, so any earlier id, or a null id, is refused.
                if (((VoidRequest)request).OriginalIds.EFTTransactionId != keyValueStoreService.GetString(SettingType.SaleId.ToString(), ""))
                {
                    throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalIds, "Original EFTTransaction Id in the request did not match the last transaction, only possible to void the last transaction");
                }
            }
        }
    }
}
