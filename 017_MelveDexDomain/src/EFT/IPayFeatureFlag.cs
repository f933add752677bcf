/*
 * Exposes twenty get-only boolean flags. By name they cover where cashback, tips, installments and
 * other inputs come from, and how tokens, refunds and voids behave. There are no setters, so each
 * value is whatever the implementing class computes.
 */
namespace MelveDex.Domain.EFT
{
    public interface IPayFeatureFlag
    {
        /// <summary>
        /// Several features come in pairs, FromPOS versus OnTerminal or FromPED, and nothing here
        /// stops both flags of a pair from being true.
        /// </summary>
        bool IsCashbackFromPOS
        {
            get;
        }

        bool IsCashbackOnTerminal
        {
            get;
        }

        bool IsTipFromPOS
        {
            get;
        }

        bool IsTipOnTerminal
        {
            get;
        }

        bool IsSurchargeFromPOS
        {
            get;
        }

        bool IsTaxFromPOS
        {
            get;
        }

        bool IsManualEntryFromPOS
        {
            get;
        }

        bool IsMOTOFromPOS
        {
            get;
        }

        bool IsTokenInResponse
        {
            get;
        }

        bool IsTokenEFT
        {
            get;
        }

        bool IsReferencedRefund
        {
            get;
        }

        bool IsStandaloneRefund
        {
            get;
        }

        bool IsVoidAny
        {
            get;
        }

        bool IsProductLevelBlocking
        {
            get;
        }

        bool IsVoucher
        {
            get;
        }

        bool IsReceiptInResponse
        {
            get;
        }

        bool IsVoidHandledAsRefund
        {
            get;
        }

        bool IsForceFlagPossible
        {
            get;
        }

        bool IsInstallmentFromPOS
        {
            get;
        }

        bool IsInstallmentFromPED
        {
            get;
        }
    }
}
