/*
 * Checks request fields against the plugin's rules, logging each failure at ERROR and throwing an
 * EFT exception that names the bad parameter where one applies. Transaction ids must be exactly 12
 * characters long. Refunds and voids are judged by the bank taken from the request's additional
 * data, because NETS and OCBC need different original identifiers. ValidateOriginalIds holds the
 * rules that refunds and voids share.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.NETSingapore
{
    internal class Validation : IValidation
    {
        private PluginLogger _pluginLogger;

        public Validation(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public void ValidateTransactionId(BaseRequest baseRequest)
        {
            // An exact length, not a maximum: a 12-character id such as "TX0000000001" passes,
            // while an 11- or 13-character id throws RequestArgumentError.
            if (baseRequest.TransactionId.Length != 12)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId needs to be exactly 12 characters.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "TransactionId needs to be exactly 12 characters.");
            }
        }

        public void ValidateRefundRequest(RefundRequest refundRequest)
        {
            var bank = Constants.GetBankType(refundRequest.AdditionalData);
            
            // NETS refunds only MOTO tenders (function I4); any other NETS tender has to be reversed with a
            // void.
            if (bank == Constants.BankType.NETS && refundRequest.TenderType != TenderType.MOTO)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "This NETS transaction cannot be refunded. Needs to be voided.");
                throw new EFTException(EFTException.EFTErrorCode.NotSupported, "This NETS transaction cannot be refunded. Needs to be voided.");
            }
            // Reached for every refund except a non-MOTO NETS one. For an OCBC refund the helper
            // returns at once, so nothing more is checked.
            ValidateOriginalIds(refundRequest.OriginalIds, TransactionType.Refund, refundRequest.TenderType, bank);
        }

        public void ValidateVoidRequest(VoidRequest voidRequest)
        {
            ValidateOriginalIds(voidRequest.OriginalIds, TransactionType.Void, voidRequest.TenderType, Constants.GetBankType(voidRequest.AdditionalData));
        }

        /// <summary>
        /// Rules by case: an OCBC refund needs nothing, and an OCBC void needs OriginalIds with an
        /// EFTTransactionId. Any other bank, NETS included, also needs OriginalIds.TransactionId.
        /// Each missing piece throws RequestArgumentError naming that field.
        /// </summary>
        private void ValidateOriginalIds(TransactionIdentification originalIds, TransactionType transactionType, TenderType tenderType, Constants.BankType bank)
        {
            if (bank == Constants.BankType.OCBC
                && transactionType == TransactionType.Refund)
            {
                return;
            }
            
            if (originalIds == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"OriginalIds missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalIds, $"OriginalIds missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
            }
            if (string.IsNullOrEmpty(originalIds.EFTTransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"OriginalIds.EFTTransactionId missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.EFTTransactionId, $"OriginalIds.EFTTransactionId missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
            }

            if (bank == Constants.BankType.OCBC)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(originalIds.TransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"OriginalIds.TransactionId missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId, $"OriginalIds.TransactionId missing. Standalone {transactionType} is not supported in NETSingapore {bank}.");
            }
        }
    }
}
