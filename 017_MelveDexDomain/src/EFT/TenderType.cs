namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Indicates the tender that was actually used in a transaction
    /// </summary>
    [System.Serializable]
    public enum TenderType
    {
        /// <summary>
        /// Tender type is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Paid by credit card
        /// </summary>
        Credit,
        /// <summary>
        /// Paid by debit card
        /// </summary>
        Debit,
        /// <summary>
        /// Paid by gift card
        /// </summary>
        GiftCard,
        /// <summary>
        /// Paid by cash
        /// </summary>
        Cash,
        /// <summary>
        /// Paid with QR code
        /// </summary>
        QR,
        /// <summary>
        /// Paid with voucher
        /// </summary>
        Voucher,
        /// <summary>
        /// Paid in installments
        /// </summary>
        Installments,
        /// <summary>
        /// MOTO (Mail Order/Telephone Order)
        /// </summary>
        MOTO,
        /// <summary>
        /// EBT (Electronic Benefits Transfer)
        /// </summary>
        EBT,
        /// <summary>
        /// EBT Cash
        /// </summary>
        EBTCash,
        /// <summary>
        /// Token is used as a source
        /// </summary>
        Token,
        /// <summary>
        /// Payment doesnt require immediate authorization 
        /// </summary>
        Deferred,
        /// <summary>
        /// Comercio, Renda e Mercado
        /// </summary>
        CMR,
        /// <summary>
        /// Flexible Spending Account (American HealthCare)
        /// </summary>
        FSA,
        /// <summary>
        /// Paid by Apple Pay
        /// </summary>
        ApplePay,
        /// <summary>
        /// Paid by Google Wallet
        /// </summary>
        GooglePay,
        /// <summary>
        /// Paid by loyalty card
        /// </summary>
        Loyalty,
        /// <summary>
        /// Paid by Mail Order
        /// </summary>
        MailOrder,
        /// <summary>
        /// Paid by Phone Order
        /// </summary>
        PhoneOrder,
        /// <summary>
        /// Paid by cheque
        /// </summary>
        Check,
        /// <summary>
        /// Pre-authorisation that the terminal completes by itself
        /// </summary>
        PreAutoComplete,
        /// <summary>
        /// EMV pre-authorisation, approved offline
        /// </summary>
        EMVOfflineAuth,
        /// <summary>
        /// Completion of an EMV pre-authorisation
        /// </summary>
        EMVAuthComplete
    }
}
