/*
 * Checks purchase, refund and void requests against the capabilities an IEFT terminal reports,
 * logging each request and throwing EFTArgumentException or EFTException at the first missing or
 * unsupported item, while some mismatches only log a warning or error. Each validator runs
 * ValidateBaseRequest, then ValidateTenderType, then its own checks, and may write defaults into
 * the request it receives. The ValidateAndNullCheck overloads replace a null request and its null
 * nested objects with new empty ones and return the instance to use.
 */
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;

namespace MelveDex.Core
{
    public sealed class RequestValidationService
    {
        public static void ValidatePurchaseRequest(PurchaseRequest request, IEFT eft, Logger logger)
        {
            logger.Log(LoggingLevel.INFO, "PurchaseRequest: " + request);

            // The default is written into the caller's request before any check runs, so it
            // persists even when validation later throws.
            if (request.OriginalIds == null)
            {
                request.OriginalIds = new TransactionIdentification();
            }

            // Runs before the amount checks below, which read AmountBreakdown and rely on it
            // having been found non-null here.
            ValidateBaseRequest(request, eft, logger);
            ValidateTenderType(request.TenderType, eft, logger);

            // Tip, surcharge or cashback amounts a terminal cannot take from the POS only produce
            // warnings; the request is not rejected and the amounts are left unchanged.
            if (!eft.IsTipFromPOS)
            {
                ValidateAmountNotIncluded(ParamName.TipAmount, request.AmountBreakdown.TipAmount, logger);
            }
            if (!eft.IsSurchargeFromPOS)
            {
                ValidateAmountNotIncluded(ParamName.SurchargeAmount, request.AmountBreakdown.SurchargeAmount, logger);
            }
            if (!eft.IsCashbackFromPOS)
            {
                ValidateAmountNotIncluded(ParamName.CashbackAmount, request.AmountBreakdown.CashbackAmount, logger);
            }
            // Gratuity is the one purchase-specific setting that rejects the request, when the
            // terminal cannot take tips itself.
            if (request.AskGratuity && !eft.IsTipOnTerminal)
            {
                logger.Log(LoggingLevel.ERROR, "AskGratuity set to true but terminal does not support it");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AskGratuity, "Terminal does not support tipping");
            }
        }

        public static void ValidateRefundRequest(RefundRequest request, IEFT eft, Logger logger)
        {
            logger.Log(LoggingLevel.INFO, "RefundRequest: " + request);

            if (request.OriginalIds == null)
            {
                request.OriginalIds = new TransactionIdentification();
            }

            ValidateBaseRequest(request, eft, logger);
            ValidateTenderType(request.TenderType, eft, logger);

            // With OriginalIds just defaulted, this rejects a refund whose EFTTransactionId is
            // missing or empty when the terminal cannot do standalone refunds.
            if ((request.OriginalIds == null || string.IsNullOrEmpty(request.OriginalIds.EFTTransactionId)) && !eft.IsStandaloneRefund)
            {
                logger.Log(LoggingLevel.ERROR, "Missing EFTTransactionId, terminal does not support standalone refund");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalIds, "Missing transaction reference, terminal does not support standalone refund");
            }

            // A referenced refund on a terminal without referenced-refund support is only logged
            // and passes validation with the request unchanged.
            if (!string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId) && !eft.IsReferencedRefund)
            {
                logger.Log(LoggingLevel.WARNING, "Terminal does not support referenced refund, defaulting to standalone refund");
            }
        }

        public static void ValidateVoidRequest(VoidRequest request, IEFT eft, Logger logger)
        {
            logger.Log(LoggingLevel.INFO, "VoidRequest: " + request);

            // Unlike purchase and refund, OriginalIds is not defaulted here, so the check below
            // uses null-conditional access.
            ValidateBaseRequest(request, eft, logger);
            ValidateTenderType(request.TenderType, eft, logger);

            // Supplying either identifier to a terminal that cannot void arbitrary transactions is
            // logged as an error but does not stop the void.
            if ((!string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId) || !string.IsNullOrEmpty(request.OriginalIds?.AdditionalId)) && !eft.IsVoidAny)
            {
                logger.Log(LoggingLevel.ERROR, "OriginalIds provided but terminal does only support voiding last transaction");
            }
        }

        /// <summary>
        /// A null argument is replaced by a new PurchaseRequest that the caller sees only through
        /// the return value. AmountBreakdown is not filled in, so a request lacking one still fails
        /// ValidateBaseRequest.
        /// </summary>
        public static PurchaseRequest ValidateAndNullCheck(PurchaseRequest purchaseRequest)
        {
            if (purchaseRequest == null)
            {
                purchaseRequest = new PurchaseRequest();
            }

            if (purchaseRequest.AdditionalData == null)
            {
                purchaseRequest.AdditionalData = new List<AdditionalData>();
            }

            if (purchaseRequest.OriginalIds == null)
            {
                purchaseRequest.OriginalIds = new TransactionIdentification();
            }

            return purchaseRequest;
        }

        public static RefundRequest ValidateAndNullCheck(RefundRequest refundRequest)
        {
            if (refundRequest == null)
            {
                refundRequest = new RefundRequest();
            }

            if (refundRequest.AdditionalData == null)
            {
                refundRequest.AdditionalData = new List<AdditionalData>();
            }

            if (refundRequest.OriginalIds == null)
            {
                refundRequest.OriginalIds = new TransactionIdentification();
            }

            return refundRequest;
        }

        public static VoidRequest ValidateAndNullCheck(VoidRequest voidRequest)
        {
            if (voidRequest == null)
            {
                voidRequest = new VoidRequest();
            }

            if (voidRequest.AdditionalData == null)
            {
                voidRequest.AdditionalData = new List<AdditionalData>();
            }

            if (voidRequest.OriginalIds == null)
            {
                voidRequest.OriginalIds = new TransactionIdentification();
            }

            return voidRequest;
        }

        public static FinalizePreAuthRequest ValidateAndNullCheck(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            if (finalizePreAuthRequest == null)
            {
                finalizePreAuthRequest = new FinalizePreAuthRequest();
            }

            if (finalizePreAuthRequest.AdditionalData == null)
            {
                finalizePreAuthRequest.AdditionalData = new List<AdditionalData>();
            }

            if (finalizePreAuthRequest.OriginalIds == null)
            {
                finalizePreAuthRequest.OriginalIds = new TransactionIdentification();
            }

            return finalizePreAuthRequest;
        }

        /// <summary>
        /// Token requests get AmountBreakdown, Installments and TokenData defaults instead of
        /// AdditionalData and OriginalIds.
        /// </summary>
        public static TokenRequest ValidateAndNullCheck(TokenRequest tokenRequest)
        {
            if (tokenRequest == null)
            {
                tokenRequest = new TokenRequest();
            }

            if (tokenRequest.AmountBreakdown == null)
            {
                tokenRequest.AmountBreakdown = new AmountBreakdown();
            }

            if (tokenRequest.Installments == null)
            {
                tokenRequest.Installments = new Installments();
            }

            if (tokenRequest.TokenData == null)
            {
                tokenRequest.TokenData = new TokenData();
            }

            return tokenRequest;
        }

        /// <summary>
        /// Only AmountBreakdown is defaulted for gift card requests.
        /// </summary>
        public static GiftCardRequest ValidateAndNullCheck(GiftCardRequest giftCardRequest)
        {
            if (giftCardRequest == null)
            {
                giftCardRequest = new GiftCardRequest();
            }

            if (giftCardRequest.AmountBreakdown == null)
            {
                giftCardRequest.AmountBreakdown = new AmountBreakdown();
            }

            return giftCardRequest;
        }

        /// <summary>
        /// Checks run in order and the first failure throws: a null or empty TransactionId, then a
        /// missing AmountBreakdown, then manual entry on a terminal that cannot accept it from the
        /// POS.
        /// </summary>
        private static void ValidateBaseRequest(BaseRequest request, IEFT eft, Logger logger)
        {
            if (string.IsNullOrEmpty(request.TransactionId))
            {
                logger.Log(LoggingLevel.ERROR, "Transaction Id is missing");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "Transaction id is missing");
            }

            if (request.AmountBreakdown == null)
            {
                logger.Log(LoggingLevel.ERROR, "AmountBreakdown is null");
                // The missing breakdown is reported against the TotalAmount parameter.
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Amount is missing");
            }

            if (request.ManualEntry && !eft.IsManualEntryFromPOS)
            {
                logger.Log(LoggingLevel.ERROR, "ManualEntry is not supported");
                // Unsupported manual entry raises a plain EFTException with NotSupported rather
                // than an EFTArgumentException, so callers telling the two apart see a capability
                // failure.
                throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support manual entry");
            }
        }

        /// <summary>
        /// Warns only for a strictly positive amount; zero or negative amounts pass silently.
        /// Example: a TipAmount of 0 logs nothing, while 1.50 logs a warning naming the parameter.
        /// </summary>
        private static void ValidateAmountNotIncluded(ParamName paramName, decimal amount, Logger logger)
        {
            if (amount > decimal.Zero)
            {
                logger.Log(LoggingLevel.WARNING, string.Format("{0} is not supported", paramName));
            }
        }

        /// <summary>
        /// Gift card, installments and QR tenders require the terminal object to implement the
        /// matching interface, while MOTO and voucher use boolean capability flags; each failure
        /// logs and throws NotSupported, and every other tender type passes unchecked.
        /// </summary>
        private static void ValidateTenderType(TenderType tenderType, IEFT eft, Logger logger)
        {
            switch (tenderType)
            {
                case TenderType.GiftCard:
                    if (!(eft is IGiftCard))
                    {
                        logger.Log(LoggingLevel.ERROR, string.Format("{0} is not supported", tenderType));
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support gift cards");
                    }
                    break;
                case TenderType.Installments:
                    if (!(eft is IInstallments))
                    {
                        logger.Log(LoggingLevel.ERROR, string.Format("{0} is not supported", tenderType));
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support installments");
                    }
                    break;
                case TenderType.MOTO:
                    if (!eft.IsMOTOFromPOS)
                    {
                        logger.Log(LoggingLevel.ERROR, string.Format("{0} is not supported", tenderType));
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support MOTO");
                    }
                    break;
                case TenderType.QR:
                    if (!(eft is IQR))
                    {
                        logger.Log(LoggingLevel.ERROR, string.Format("{0} is not supported", tenderType));
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support QR");
                    }
                    break;
                case TenderType.Voucher:
                    if (!eft.IsVoucher)
                    {
                        logger.Log(LoggingLevel.ERROR, string.Format("{0} is not supported", tenderType));
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Terminal does not support vouchers");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
