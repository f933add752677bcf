// The ApplePay plugin's EFT: feature flags only, all false, as in the GooglePay sibling.
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.ApplePay
{
    /// <summary>
    /// Electronic Funds Transfers
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag
    {
        /// <summary>
        /// Every flag below returns false: this EFT declares none of the payment features the
        /// interface asks about.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => false;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => false;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// The constructor stores nothing from the EAManagement passed in, so every instance
        /// answers the same.
        /// </summary>
        public EFT(EAManagement eam)
        {
        }
    }
}
