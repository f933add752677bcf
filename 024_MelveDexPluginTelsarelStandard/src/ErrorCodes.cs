namespace MelveDex.Plugin.Telsarel.Standard
{
    /// <summary>
    /// Error codes returned from Telsarel
    /// </summary>
    internal class ErrorCodes
    {
        /// <summary>
        /// Processor Unavailable - Customer Must Wait - 3 attempt
        /// </summary>
        public const string ProcessorUnavailable = "1001";
        /// <summary>
        /// Processor communication failure - Card Declined - 3 attempt
        /// </summary>
        public const string ProcessorCommunicationFailure = "2011";
        /// <summary>
        /// Timeout - Card Declined - 3 attempt
        /// </summary>
        public const string Timeout = "4003";
        /// <summary>
        /// UTG - The device timed out or is otherwise not responding. This is a terminal error. Terminal must be manually reset
        /// </summary>
        public const string ComTimeout = "9012";
        /// <summary>
        /// UTG - Timeout waiting for ENQ. Possible physical connection issue or UTG is offline. All subsequent requests will fail until services are restored
        /// </summary>
        public const string ComENQTimeout = "9018";
        /// <summary>
        /// UTG - Auto-TIC by UTG indicates that no ACK was received. This error should not be possible in modern UTG instances.
        /// </summary>
        public const string ComAckTimeout = "9020";
        /// <summary>
        /// UTG - Timeout waiting for additional characters in the current message. Possible physical connection issue.
        /// </summary>
        public const string ComCharTimeout = "9023";
        /// <summary>
        /// UTG - The UTG timeout expired and no response was received from reader
        /// </summary>
        public const string UTGTimeout = "9033";
        /// <summary>
        /// UTG - Some portion of the request message configuration was invalid or missing. Integrators might want to break out this error further due to the number of error sub-types.
        /// </summary>
        public const string InvalidData = "9036";
        /// <summary>
        /// Base Key Failure - Customer Must Wait - 3 attempt
        /// </summary>
        public const string BaseKeyFailure = "9070";
        /// <summary>
        /// UTG - Indicates the UTG encryption driver encountered an error. Requests will fail, Station must be restarted after the issue with the driver and/or reader is corrected
        /// </summary>
        public const string EncryptionFailure = "9076";
        /// <summary>
        /// Any Host Error (details 1s may be appended to any “91XX” message) - Customer Must Wait - 3 attempt
        /// </summary>
        public const string HostError = "91XX";
        /// <summary>
        /// Customer Must Wait - 3 attempt
        /// </summary>
        public const string USEMCEError = "9179";
        /// <summary>
        /// Customer Must Wait - 3 attempt
        /// </summary>
        public const string PANMismatch = "9180";
        /// <summary>
        /// Card error - Running Transaction
        /// </summary>
        public const string NoMSRData = "9270";
        /// <summary>
        /// Retry or don’t apply discount - Running Transaction
        /// </summary>
        public const string NoCouponData = "9271";
        /// <summary>
        /// Refuse the card and rerun - Card Declined
        /// </summary>
        public const string NoDebitReturn = "9401";
        /// <summary>
        /// Refuse the card and rerun - Card Declined
        /// </summary>
        public const string CardTrackError = "9402";
        /// <summary>
        /// Customer Must Wait
        /// </summary>
        public const string Cancelled = "9501";
        /// <summary>
        /// Restart - Card Cancelled
        /// </summary>
        public const string CanceledByCustomer = "9551";
        /// <summary>
        /// Customer Must Wait - 2 attempt
        /// </summary>
        public const string ImgTypeNotSupported = "9553";
        /// <summary>
        /// Ask customer to complete selection Must enter all digits, press “Enter” to complete - Retry
        /// </summary>
        public const string NoPinEntered = "9601";
        /// <summary>
        /// Restart and Call the Help Desk - Customer Must Wait - 3 attempt
        /// </summary>
        public const string ConfigurationError = "9803";
        /// <summary>
        /// Invalid Invoice Number – Contact Telsarel Support (see 1s appended for details) - Customer Must Wait - 3 attempt
        /// </summary>
        public const string NoInvoice = "9815";
        /// <summary>
        /// No Card Information Provided – Missing PAN - Card Declined - 3 attempt
        /// </summary>
        public const string NoCardInfo = "9819";
        /// <summary>
        /// Failed Luhn – Failed Luhn Algorithm – Card Declined - 3 attempt
        /// </summary>
        public const string LuhnFail = "9820";
        /// <summary>
        /// Card Error" – Invoice Is Invalid – Card Declined - 3 attempt
        /// </summary>
        public const string InvoiceInvalid = "9824";
        /// <summary>
        /// Wrong Card Used on Tender – Reprocess Card on proper tender – Card Declined - 3 attempt
        /// </summary>
        public const string CardMismatch = "9836";
        /// <summary>
        /// Expiration Date Is Invalid – Card Declined - 3 attempt
        /// </summary>
        public const string ExpirationError = "9837";
        /// <summary>
        /// Failed Luhn – Invoice Amount Exceeded – Card Declined - 3 attempt
        /// </summary>
        public const string AmountExceeded = "9838";
        /// <summary>
        /// Card Error – Token Decryption Failed – Card Declined - 3 attempt
        /// </summary>
        public const string CardError = "9842";
        /// <summary>
        /// Card Error – Card Token Not Found - Card Declined - 3 attempt
        /// </summary>
        public const string CardTokenNotFound = "9846";
        /// <summary>
        /// Card Refused – Card Not Allowed - Card Declined - 3 attempt
        /// </summary>
        public const string NotAllowed = "9861";
        /// <summary>
        /// Card Error – Request Does Not Contain an Authorized Auth Token – Card Declined - 3 attempt
        /// </summary>
        public const string AuthTokenError = "9862";
        /// <summary>
        /// Verify UTG timeout greater than reader timeout – Customer Must Wait - 3 attempt
        /// </summary>
        public const string ResponseTimeout = "9951";
        /// <summary>
        /// Processor Not Available - Card Declined - 3 attempt
        /// </summary>
        public const string ProcessorNotAvailable = "9957";
        /// <summary>
        /// Timeout Waiting for Telsarel Response (recommend reversal) - Customer Must Wait - 3 attempt
        /// </summary>
        public const string TransactionTimeout = "9960";
        /// <summary>
        /// Timed Out - Unknown State Please Reverse or Run Duplicate Refund Transaction
        /// </summary>
        public const string TransactionTimeoutUnknown = "9961";
    }
}
