/*
 * Carries the result of a gift card operation: status codes, identifiers, card data, approved and
 * available amounts, currency and a customer receipt. The constructor fills every member with an
 * empty string, zero, an Unknown value or a new Receipt, so a fresh response can be printed or
 * read without null checks. Nothing here checks the values against each other; callers set them
 * after the operation.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class GiftCardResponse
    {
        public String GiftCardMessage { get; set; }
        /// <summary>
        /// ProcessResult uses the gift-card-specific code type, while ResultCode uses the shared
        /// one.
        /// </summary>
        public GiftCardResultCode ProcessResult { get; set; }
        public ResultCode ResultCode { get; set; }
        public String ProcessId { get; set; }
        public String PWCTransactionId { get; set; }
        public String GiftCardTransactionId { get; set; }
        public TenderType TenderType { get; set; }
        /// <summary>
        /// Printed as stored; this class applies no masking of its own, unlike CardDetails.
        /// </summary>
        public String MaskedCardNumber { get; set; }
        public String Cardholder { get; set; }
        public String ExpirationMonth { get; set; }
        public String ExpirationYear { get; set; }
        public GiftCardTransactionType TransactionType { get; set; }
        public GiftCardVerificationMethod VerificationMethod { get; set; }
        /// <summary>
        /// ApprovedAmount and AvailableAmount are independent decimals, and neither is derived from
        /// the other here.
        /// </summary>
        public Decimal ApprovedAmount { get; set; }
        public Decimal AvailableAmount { get; set; }
        public CurrencyCode CurrencyCode { get; set; }
        public Receipt CustomerReceipt { get; set; }

        public GiftCardResponse ()
        {
            GiftCardMessage = String.Empty;
            ProcessResult = GiftCardResultCode.Unknown;
            // A new response reports ResultCode Success while ProcessResult is Unknown, so a
            // caller that checks only ResultCode sees success until it is set otherwise.
            ResultCode = ResultCode.Success;
            ProcessId = String.Empty;
            PWCTransactionId = String.Empty;
            GiftCardTransactionId = String.Empty;
            TenderType = TenderType.Unknown;
            MaskedCardNumber = String.Empty;
            Cardholder = String.Empty;
            ExpirationMonth = String.Empty;
            ExpirationYear = String.Empty;
            TransactionType = GiftCardTransactionType.Unknown;
            VerificationMethod = GiftCardVerificationMethod.Unknown;
            ApprovedAmount = Decimal.Zero;
            AvailableAmount = Decimal.Zero;
            CurrencyCode = CurrencyCode.Unknown;
            // A new Receipt starts with empty Lines and AdditionalData lists.
            CustomerReceipt = new Receipt();
        }

        /// <summary>
        /// The receipt is shown through Receipt.ToString, which gives its type, its flag and its
        /// list counts rather than the receipt text.
        /// </summary>
        public override string ToString ()
        {
            return $"[GiftCardResponse: GiftCardMessage={GiftCardMessage}; " +
                    $"ProcessResult={ProcessResult}; " +
                    $"ResultCode={ResultCode}; " +
                    $"ProcessId={ProcessId}; PWCTransactionId={PWCTransactionId}; GiftCardTransactionId={GiftCardTransactionId}; " +
                    $"TenderType={TenderType}; " +
                    $"MaskedCardNumber={MaskedCardNumber}; Cardholder={Cardholder}; ExpirationMonth={ExpirationMonth}; ExpirationYear={ExpirationYear}; " +
                    $"VerificationMethod={VerificationMethod}; " +
                    $"ApprovedAmount={ApprovedAmount}; " +
                    $"AvailableAmount={AvailableAmount}; " +
                    $"CurrencyCode={CurrencyCode}; " +
                    $"CustomerReceipt={CustomerReceipt}]";
        }

        /// <summary>
        /// Puts the same fields one per line; the receipt is again shown by its counts and not by
        /// GetReceiptText.
        /// </summary>
        public string PrettyPrint()
        {
            return $"[GiftCardResponse: \n  GiftCardMessage={GiftCardMessage}; \n" +
                    $"  ProcessResult={ProcessResult}; " +
                    $"\n  ResultCode={ResultCode}; " +
                    $"\n  ProcessId={ProcessId}; " +
                    $"\n  PWCTransactionId={PWCTransactionId}; " +
                    $"\n  GiftCardTransactionId={GiftCardTransactionId}; " +
                    $"\n  TenderType={TenderType}; " +
                    $"\n  MaskedCardNumber={MaskedCardNumber}; " +
                    $"\n  Cardholder={Cardholder}; " +
                    $"\n  ExpirationMonth={ExpirationMonth}; " +
                    $"\n  ExpirationYear={ExpirationYear}; \n  VerificationMethod={VerificationMethod}; " +
                    $"\n  ApprovedAmount={ApprovedAmount}; " +
                    $"\n  AvailableAmount={AvailableAmount}; " +
                    $"\n  CurrencyCode={CurrencyCode}; " +
                    $"\n  CustomerReceipt={CustomerReceipt}]";
        }
    }
}
