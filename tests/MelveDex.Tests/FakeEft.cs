/*
 * Supplies an IEFT with settable capability flags and no behaviour, so Core rules can be tested
 * against any mix of flags.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Tests
{
    /// <summary>An IEFT whose capability flags a test sets, for the Core rules that read them.</summary>
    public class FakeEft : IEFT
    {
        /// <summary>
        /// Every flag is an auto-property that defaults to false, so a test sets only the flags the
        /// rule under test reads.
        /// </summary>
        public bool IsCashbackFromPOS { get; set; }
        public bool IsCashbackOnTerminal { get; set; }
        public bool IsTipFromPOS { get; set; }
        public bool IsTipOnTerminal { get; set; }
        public bool IsSurchargeFromPOS { get; set; }
        public bool IsTaxFromPOS { get; set; }
        public bool IsManualEntryFromPOS { get; set; }
        public bool IsMOTOFromPOS { get; set; }
        public bool IsTokenInResponse { get; set; }
        public bool IsTokenEFT { get; set; }
        public bool IsReferencedRefund { get; set; }
        public bool IsStandaloneRefund { get; set; }
        public bool IsVoidAny { get; set; }
        public bool IsProductLevelBlocking { get; set; }
        public bool IsVoucher { get; set; }
        public bool IsReceiptInResponse { get; set; }
        public bool IsVoidHandledAsRefund { get; set; }
        public bool IsForceFlagPossible { get; set; }
        public bool IsInstallmentFromPOS { get; set; }
        public bool IsInstallmentFromPED { get; set; }
    }

    /// <summary>
    /// Adds IQR without any members of its own, for rules that check whether an EFT implements that
    /// interface.
    /// </summary>
    public class FakeQrEft : FakeEft, IQR
    {
    }
}
