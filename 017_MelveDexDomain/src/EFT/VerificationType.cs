namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Unknown sits near the end rather than at zero, so a default-initialized value is Signature,
    /// not Unknown.
    /// </summary>
    [System.Serializable]
    public enum VerificationType
    {
        /// <summary>
        /// The cashier should verify that the customer's signature matches the signature on the transaction receipt.
        /// </summary>
        Signature,
        /// <summary>
        /// The cashier should verify that the card number and expiry date matches the embossed card number and expiry date on the plastic card.
        /// </summary>
        CardData,
        /// <summary>
        /// The cashier should verify that the total amount matches the total amount shown on the terminal.
        /// </summary>
        TotalAmount,
        /// <summary>
        /// The cashier should verify that the cash back amount matches the cash back amount shown on the terminal.
        /// </summary>
        CashbackAmount,
        /// <summary>
        /// The cashier should verify that the amount entered on the terminal matches the amount intended for the transaction
        /// </summary>
        Amount1,
        /// <summary>
        /// The cashier should verify that the amount entered on the terminal matches the amount intended for the transaction
        /// </summary>
        Amount2,
        /// <summary>
        /// The cashier should direct the customer to contact an operator to authorize the transaction.
        /// </summary>
        VoiceAuthentication,
        /// <summary>
        /// The cashier should provide the information requested in the print message and allow the terminal to print a receipt.
        /// </summary>
        PrintReceipt,
        /// <summary>
        /// The cashier should put new paper into the terminal before printing.
        /// </summary>
        OutOfPaper,
        /// <summary>
        /// The cashier should verify that the food and cash benefit balances shown are sufficient to complete the transaction.
        /// </summary>
        EBT,
        /// <summary>
        /// During a transaction, the cashier should select the payment plan as indicated on the display of the PED.
        /// </summary>
        NumberOfInstallments,
        /// <summary>
        /// The cashier should select the tip amount from the list displayed on the PED.
        /// </summary>
        SingleSelection,
        /// <summary>
        /// Verification type is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Verify a partial authorization code
        /// </summary>
        AuthCode
    }
}
