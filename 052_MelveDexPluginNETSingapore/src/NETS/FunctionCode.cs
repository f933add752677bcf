namespace MelveDex.Plugin.NETSingapore.NETS
{
    /// <summary>
    /// Two-character function codes that select the terminal operation; NETS and credit card paths
    /// use different codes for the same action, such as voids "13" and "I1".
    /// </summary>
    static class FunctionCode
    {
        internal const string NETSPurchase = "30";
        internal const string NETSVoid = "13";
        internal const string CreditCardSale = "I0";
        internal const string CreditCardRefund = "I4";
        internal const string CreditCardVoid = "I1";
        internal const string InstallmentSale = "I7";
        internal const string InstallmentVoid = "I8";
        internal const string GetLastApprovedTransaction = "56";
        /// <summary>
        /// Settlement, pre-settlement and settlement receipt are separate codes.
        /// </summary>
        internal const string Settlement = "81";
        internal const string PreSettlement = "86";
        internal const string SettlementReceipt = "85";
    }
}
