/*
 * Models the JSON reply of a transaction listing: RootObject holds a list of Datum entries,
 * root-level links and a _page block with paging counts. Each Datum describes one transaction with
 * string-typed members, a Reader with per-scheme terminal ids, its own links and a type code.
 * ToTransactionResponse maps only the first Datum, together with a separately fetched
 * ReceiptResponse, into the domain TransactionResponse. It sets the static
 * ReceiptConstructor.ReceiptWidth before building the receipt.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects {
    /// <summary>
    /// Declared without an access modifier, so it is internal; it holds only the nested payload
    /// classes and the static mapper.
    /// </summary>
    class Transactions {

        /// <summary>
        /// Envelope of a listing: data may hold several transactions, but the mapper reads only
        /// index 0.
        /// </summary>
        public class RootObject {
            public string status { get; set; }
            public List<Datum> data { get; set; }
            public List<Link2> links { get; set; }
            /// <summary>
            /// Bound to the JSON member _page, holding the paging counts of the listing.
            /// </summary>
            public Page _page { get; set; }
        }

        /// <summary>
        /// Terminal identifier per card scheme, one string member for each of the five schemes
        /// listed.
        /// </summary>
        public class TerminalIds {
            public string MAESTRO { get; set; }
            public string MASTERCARD { get; set; }
            public string VISA { get; set; }
            public string VISA_ELECTRON { get; set; }
            public string AMERICAN_EXPRESS { get; set; }
        }

        public class Details {
            public string serialNo { get; set; }
            public string hardwareRevision { get; set; }
            public TerminalIds terminalIds { get; set; }
        }

        public class Reader {
            public string identifier { get; set; }
            public string model { get; set; }
            public string created { get; set; }
            public string status { get; set; }
            public Details details { get; set; }
        }
        public class StatusDetails {
            public string code { get; set; }
            public string description { get; set; }
            public string developerDescription { get; set; }
        }

        public class CustomerVerification {
            public string type { get; set; }
        }

        public class PaymentDetails {
            public string scheme { get; set; }
            public string source { get; set; }
            public CustomerVerification customerVerification { get; set; }
            public string maskedAccount { get; set; }
            public string maskedTrack2 { get; set; }
        }

        public class ProcessingDetails {
            public object sessionIdentifier { get; set; }
            public object sessionCreated { get; set; }
            public string identifier { get; set; }
            public string timestamp { get; set; }
            public string status { get; set; }
        }

        public class LocationDetails {
            public object latitude { get; set; }
            public object longitude { get; set; }
            public object horizontalAccuracy { get; set; }
        }

        public class Emv {
            public string applicationID { get; set; }
            public string applicationLabel { get; set; }
            public string terminalVerificationResult { get; set; }
            public string transactionStatusInformation { get; set; }
        }

        public class ReceiptDetails {
            public string authorizationCode { get; set; }
            public Emv emv { get; set; }
        }

        public class RefundDetails {
            public List<object> process { get; set; }
            public string status { get; set; }
            public List<object> refundTransactions { get; set; }
            public double refundableAmount { get; set; }
        }

        public class ClearingDetails {
            public string institute { get; set; }
            public string transactionIdentifier { get; set; }
            public string originalTransactionIdentifier { get; set; }
            public string authorizationCode { get; set; }
            public string completed { get; set; }
            public string merchantId { get; set; }
            public string terminalId { get; set; }
            public object statusText { get; set; }
        }

        public class Merchant {
            public string identifier { get; set; }
            public string name { get; set; }

        }

        public class SdkDetails {
            public string sdkVersion { get; set; }
            public string osVersion { get; set; }
            public string deviceOs { get; set; }
            public string clientId { get; set; }
        }

        public class Link {
            public string rel { get; set; }
            public string href { get; set; }
        }

        /// <summary>
        /// Holds the type code of an entry, separate from the plain type string that the mapper
        /// reads.
        /// </summary>
        public class TypeDetails {
            public string code { get; set; }
        }

        /// <summary>
        /// One transaction of the listing; besides the transaction fields it carries its own links
        /// and typeDetails.
        /// </summary>
        public class Datum {
            public Reader reader { get; set; }
            public string identifier { get; set; }
            public string groupIdentifier { get; set; }
            public string customIdentifier { get; set; }
            public string referencedTransactionIdentifier { get; set; }
            public double amount { get; set; }
            public string currency { get; set; }
            public string created { get; set; }
            public DateTime createdTimeZoned { get; set; }
            public string processingMode { get; set; }
            public string status { get; set; }
            public StatusDetails statusDetails { get; set; }
            public string subject { get; set; }
            public string type { get; set; }
            public string mode { get; set; }
            public PaymentDetails paymentDetails { get; set; }
            public ProcessingDetails processingDetails { get; set; }
            public LocationDetails locationDetails { get; set; }
            public ReceiptDetails receiptDetails { get; set; }
            public RefundDetails refundDetails { get; set; }
            public ClearingDetails clearingDetails { get; set; }
            public Merchant merchant { get; set; }
            public bool captured { get; set; }
            public SdkDetails sdkDetails { get; set; }
            public string workflow { get; set; }
            public List<Link> links { get; set; }
            public TypeDetails typeDetails { get; set; }
        }

        /// <summary>
        /// Same shape as Link; used for the root-level links of the listing, while Link is used
        /// inside each Datum.
        /// </summary>
        public class Link2 {
            public string rel { get; set; }
            public string href { get; set; }
        }

        /// <summary>
        /// Paging counts returned with the listing; the mapper does not read them.
        /// </summary>
        public class Page {
            public int size { get; set; }
            public int totalElements { get; set; }
            public int totalPages { get; set; }
            public int number { get; set; }
        }

        /// <summary>
        /// Maps the first transaction of a listing plus its receipt. An empty data list throws
        /// ArgumentOutOfRangeException at the index below, and a null data list or null
        /// paymentDetails throws NullReferenceException.
        /// </summary>
        internal static TransactionResponse ToTransactionResponse(RootObject jsonResponse, ReceiptResponse jsonReceipt, int receiptWidth, PluginLogger pluginLogger)
        {
            TransactionResponse r = new TransactionResponse();
            // Only the first entry is used; any further entries are ignored.
            Datum d = jsonResponse.data[0];
            // Static width used by ReceiptConstructor; set before the receipt is built at the end,
            // as that call takes no width.
            ReceiptConstructor.ReceiptWidth = receiptWidth;
            r.AmountBreakdown = new AmountBreakdown();
            // The double amount is cast to decimal and rounded away from zero: 7.625 becomes 7.63
            // rather than 7.62.
            r.AmountBreakdown.TotalAmount = decimal.Round((decimal)d.amount, 2, MidpointRounding.AwayFromZero);
            r.AmountBreakdown.CurrencyCode = MelveDex.Core.CurrencyCodeService.Instance.GetCurrencyCode(d.currency);
            r.Ids.EFTTransactionId = d.identifier;
            // One status string drives both the result code and the authorization status.
            r.ResultCode = MappingService.GetStatusCode(d.status);
            r.Ids.TransactionId = d.customIdentifier;
            r.AuthorizationStatus = MappingService.GetAuthStatus(d.status);
            // paymentDetails is dereferenced directly, so it must be present; a missing
            // maskedAccount leaves CardNumber null.
            r.CardDetails.CardNumber = d.paymentDetails.maskedAccount?.ToString();
            r.TransactionType = MappingService.GetTransactionType(d?.type);
            // The subject text becomes the EFT message.
            r.EftMessage = d.subject;

            // Without a verification type the VerificationMethod is left unset.
            if (d.paymentDetails?.customerVerification?.type != null) {
                r.VerificationMethod = MappingService.GetFTVerificationMethod(d.paymentDetails?.customerVerification?.type?.ToString());
            }

            // A missing scheme leaves CardIssuer null.
            r.CardDetails.CardIssuer = d.paymentDetails?.scheme?.ToString();
            // The receipt is built from jsonReceipt alone, with the width set above.
            r.CustomerReceipt = ReceiptConstructor.JsonReceiptToMelveDexReceipt(jsonReceipt, pluginLogger);
            return r;
        }
    }
}
