using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.GooglePay
{
    /// <summary>
    /// Electronic Funds Transfers
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag
    {
        /// <summary>
        /// Every feature flag is a constant false, so the host is told this plugin supports no
        /// optional payment features.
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

        /// <summary>
        /// True if [is void handled as refund].
        /// </summary>
        public bool IsVoidHandledAsRefund => false;

        /// <summary>
        /// True if [is force flag possible].
        /// </summary>
        public bool IsForceFlagPossible => false;

        /// <summary>
        /// True if Pay provides feature for completing transactions using installments
        /// </summary>
        public bool IsInstallmentFromPOS => false;

        /// <summary>
        /// True if Pay provides feature for installments from the PED
        /// </summary>
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// The management object is accepted but not stored, so this object holds no state and each
        /// GetEFT call returns an independent, identical instance.
        /// </summary>
        public EFT(EAManagement eam)
        {
        }
    }
}
