/*
 * Captures a snapshot of the capability flags an EFT implementation reports, such as cashback,
 * tips, refunds, voids, tokens and installments. It exposes them through read-only Is...
 * properties for IPayFeatureFlag. SetFlags copies every flag from an IEFT at the moment of the
 * call, so later changes on that IEFT are not seen until SetFlags runs again. The
 * underscore-prefixed properties hold the state and have public setters, so callers can also fill
 * the flags one by one without an IEFT.
 */
using MelveDex.Domain.EFT.FeatureFlag;

namespace MelveDex.Domain.EFT.FeatureFlag
{
    public class PayFeatureFlagDTO : IPayFeatureFlag
    {
        /// <summary>
        /// All twenty flags default to false, so a new instance reports no capability until
        /// SetFlags or a setter changes it.
        /// </summary>
        public bool _isCashbackFromPOS { get; set; }
        public bool _isCashbackOnTerminal { get; set; }
        public bool _isTipFromPOS { get; set; }
        public bool _isTipOnTerminal { get; set; }
        public bool _isSurchargeFromPOS { get; set; }
        public bool _isTaxFromPOS { get; set; }
        public bool _isManualEntryFromPOS { get; set; }
        public bool _isMOTOFromPOS { get; set; }
        public bool _isTokenInResponse { get; set; }
        public bool _isTokenEFT { get; set; }
        public bool _isReferencedRefund { get; set; }
        public bool _isStandaloneRefund { get; set; }
        public bool _isVoidAny { get; set; }
        public bool _isProductLevelBlocking { get; set; }
        public bool _isVoucher { get; set; }
        public bool _isReceiptInResponse { get; set; }
        public bool _isVoidHandledAsRefund { get; set; }
        public bool _isForceFlagPossible { get; set; }
        public bool _isInstallmentFromPOS { get; set; }
        public bool _isInstallmentFromPED { get; set; }

        /// <summary>
        /// Each Is... property only reads its matching underscore property, with no storage of its
        /// own. Setting _isTipFromPOS to true makes IsTipFromPOS return true at once.
        /// </summary>
        public bool IsCashbackFromPOS => _isCashbackFromPOS;
        public bool IsCashbackOnTerminal => _isCashbackOnTerminal;
        public bool IsTipFromPOS => _isTipFromPOS;
        public bool IsTipOnTerminal => _isTipOnTerminal;
        public bool IsSurchargeFromPOS => _isSurchargeFromPOS;
        public bool IsTaxFromPOS => _isTaxFromPOS;
        public bool IsManualEntryFromPOS => _isManualEntryFromPOS;
        public bool IsMOTOFromPOS => _isMOTOFromPOS;
        public bool IsTokenInResponse => _isTokenInResponse;
        public bool IsTokenEFT => _isTokenEFT;
        public bool IsReferencedRefund => _isReferencedRefund;
        public bool IsStandaloneRefund => _isStandaloneRefund;
        public bool IsVoidAny => _isVoidAny;
        public bool IsProductLevelBlocking => _isProductLevelBlocking;
        public bool IsVoucher => _isVoucher;
        public bool IsReceiptInResponse => _isReceiptInResponse;
        public bool IsVoidHandledAsRefund => _isVoidHandledAsRefund;
        public bool IsForceFlagPossible => _isForceFlagPossible;
        public bool IsInstallmentFromPOS => _isInstallmentFromPOS;
        public bool IsInstallmentFromPED => _isInstallmentFromPED;

        /// <summary>
        /// eft must not be null, because a null argument throws on the first read. Each flag is
        /// copied one to one and none is derived from another, so a wrong line affects only that
        /// one flag.
        /// </summary>
        public void SetFlags(IEFT eft)
        {
            _isCashbackFromPOS = eft.IsCashbackFromPOS;
            _isCashbackOnTerminal = eft.IsCashbackOnTerminal;
            
            _isTipFromPOS = eft.IsTipFromPOS;
            _isTipOnTerminal = eft.IsTipOnTerminal;
            
            _isSurchargeFromPOS = eft.IsSurchargeFromPOS;
            _isTaxFromPOS = eft.IsTaxFromPOS;
            
            _isManualEntryFromPOS = eft.IsManualEntryFromPOS;
            
            _isMOTOFromPOS = eft.IsMOTOFromPOS;
            
            _isTokenInResponse = eft.IsTokenInResponse;
            _isTokenEFT = eft.IsTokenEFT;
            
            _isReferencedRefund = eft.IsReferencedRefund;
            _isStandaloneRefund = eft.IsStandaloneRefund;
            
            _isVoidAny = eft.IsVoidAny;
            
            _isProductLevelBlocking = eft.IsProductLevelBlocking;
            
            _isVoucher = eft.IsVoucher;
            
            _isReceiptInResponse = eft.IsReceiptInResponse;
            
            _isVoidHandledAsRefund = eft.IsVoidHandledAsRefund;

            _isForceFlagPossible = eft.IsForceFlagPossible;
            
            _isInstallmentFromPOS = eft.IsInstallmentFromPOS;
            
            _isInstallmentFromPED = eft.IsInstallmentFromPED;
        }
    }
}
