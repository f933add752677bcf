/*
 * Turns domain purchase, refund and void requests into VIMRequest objects for the terminal. Each
 * public builder calls CreateBaseRequest, which first runs VerifyRequestData and then fills the
 * shared fields from the request and from the settings service. VerifyRequestData throws
 * EFTArgumentException for a missing breakdown, a zero total, a surcharge, or a negative or too
 * large amount. The public method then adds its own fields and logs the request.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Request;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    internal class RequestHandler
    {
        private ISettingsService _settingsService;
        /// <summary>
        /// Password and merchant ID are expression-bodied, so each access asks the settings service
        /// again; nothing is cached in this class.
        /// </summary>
        string password => _settingsService.GetValueString(ExternalAccessoryManagement.SettingType.Password).ToString();
        readonly PluginLogger _pluginLogger;
        string merchantID => _settingsService.GetValueString(ExternalAccessoryManagement.SettingType.MerchantID).ToString();

        public RequestHandler(ISettingsService ss, PluginLogger pluginLogger) {
            _settingsService = ss;
            _pluginLogger = pluginLogger;
        }

        public VIMRequest CreatePurchaseRequest(PurchaseRequest request)
        {
            var vimRequest = CreateBaseRequest(request);
            // Only purchases carry cashback; refund and void requests leave CashbackAmount at its
            // default.
            vimRequest.CashbackAmount = request.AmountBreakdown.CashbackAmount;

            _pluginLogger.Log(LoggingLevel.DEBUG, "VIMRequest: " + request.ToString());

            return vimRequest;
        }

        public VIMRequest CreateRefundRequest(RefundRequest request)
        {
            var vimRequest = CreateBaseRequest(request);

            _pluginLogger.Log(LoggingLevel.DEBUG, "VIMRequest: " + request.ToString());

            return vimRequest;
        }

        public VIMRequest CreateVoidRequest(VoidRequest request)
        {
            var vimRequest = CreateBaseRequest(request);

            // The null-conditional reads leave all three original ids null when OriginalIds is
            // absent, instead of throwing.
            vimRequest.OriginalTransactionId = request.OriginalIds?.TransactionId;
            vimRequest.OriginalEFTTransactionId = request.OriginalIds?.EFTTransactionId;
            vimRequest.OriginalAdditionalId = request.OriginalIds?.AdditionalId;

            _pluginLogger.Log(LoggingLevel.DEBUG, request.ToString());

            return vimRequest;
        }


        private VIMRequest CreateBaseRequest(BaseRequest request)
        {
            // Validation runs before any field is read, so a null AmountBreakdown raises the EFT
            // argument exception rather than a NullReferenceException inside the initializer
            // below.
            VerifyRequestData(request);

            // ECRId takes the MerchantID setting and Password the Password setting; the amounts
            // and currency come from the request's breakdown.
            return new VIMRequest
            {
                ECRId = merchantID,
                TransactionId = request.TransactionId,
                TotalAmount = request.AmountBreakdown.TotalAmount,
                CurrencyType = request.AmountBreakdown.CurrencyCode,
                Password = password
            };
        }
        private void VerifyRequestData(BaseRequest request)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");
            if (request.AmountBreakdown == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "Needs to have a value");
            }

            // A zero total is rejected here explicitly because VerifyAmount below treats zero as
            // valid and returns early.
            if (request.AmountBreakdown.TotalAmount == 0.0M)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be equal to 0");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Amount can't be equal to 0");
            }
            
            if (request.AmountBreakdown.SurchargeAmount > 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Ixdara Nordic does not support surcharge");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.SurchargeAmount, "Surcharge is unsupported in Ixdara Nordic");
            }

            VerifyAmount(request.AmountBreakdown.TotalAmount, ParamName.TotalAmount);
            
            VerifyAmount(request.AmountBreakdown.TipAmount, ParamName.TipAmount);
            
            VerifyAmount(request.AmountBreakdown.CashbackAmount, ParamName.CashbackAmount);
        }

        /// <summary>
        /// Zero passes, negatives throw, and anything from int.MaxValue up throws: 2147483646
        /// passes, while 2147483647 throws. A tip or cashback of 0 therefore simply means the field
        /// is unused.
        /// </summary>
        private void VerifyAmount(decimal amount, ParamName paramName)
        {
            if (amount == 0)
            {
                return;
            }
            if (amount < 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be less than zero");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be less than zero.");
            }
            if (amount >= int.MaxValue)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount is can't be larger than " + int.MaxValue);
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount is can't be larger than " + int.MaxValue);
            }
        }
    }
}
