/*
 * Models the JSON reply for one transaction as classes nested under RootObject, whose data member
 * carries the amount, currency, identifiers and status, plus nested payment, receipt, clearing and
 * device details. Many leaf members are typed object, so any JSON value deserializes into them and
 * the mapper reads them through ToString. ToTransactionResponse converts a RootObject and a
 * separately fetched ReceiptResponse into the domain TransactionResponse. It sets the static
 * ReceiptConstructor.ReceiptWidth before it builds the receipt.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects {

    /// <summary>
    /// Container only for the nested payload classes and the static mapper; it holds no instance
    /// state.
    /// </summary>
    class Transaction {
        public class StatusDetails {
            public string code { get; set; }
            public string description { get; set; }
            public string developerDescription { get; set; }
        }

        public class CustomerVerification {
            /// <summary>
            /// Typed object so that whatever the JSON carries deserializes; the mapper turns it
            /// into a verification method through ToString.
            /// </summary>
            public object type { get; set; }
        }

        public class PaymentDetails {
            /// <summary>
            /// Becomes the card issuer in the mapped response.
            /// </summary>
            public object scheme { get; set; }
            public object source { get; set; }
            public CustomerVerification customerVerification { get; set; }
            /// <summary>
            /// Read by the mapper as the masked card number via ToString.
            /// </summary>
            public object maskedAccount { get; set; }
            public object maskedTrack2 { get; set; }
        }

        public class ProcessingDetails {
            public object sessionIdentifier { get; set; }
            public object sessionCreated { get; set; }
            public object identifier { get; set; }
            public object timestamp { get; set; }
            public object status { get; set; }
        }

        public class LocationDetails {
            public object latitude { get; set; }
            public object longitude { get; set; }
            public object horizontalAccuracy { get; set; }
        }

        public class Emv {
            public object applicationID { get; set; }
            public object applicationLabel { get; set; }
            public object terminalVerificationResult { get; set; }
            public object transactionStatusInformation { get; set; }
        }

        public class ReceiptDetails {
            public object authorizationCode { get; set; }
            public Emv emv { get; set; }
        }

        public class RefundDetails {
            public List<object> process { get; set; }
            public string status { get; set; }
            public List<object> refundTransactions { get; set; }
            public decimal refundableAmount { get; set; }
        }

        public class ClearingDetails {
            public string institute { get; set; }
            public object transactionIdentifier { get; set; }
            public object originalTransactionIdentifier { get; set; }
            public object authorizationCode { get; set; }
            public object completed { get; set; }
            public object merchantId { get; set; }
            public object terminalId { get; set; }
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

        /// <summary>
        /// Payload of a single transaction; status feeds both the result code and the authorization
        /// status, and customIdentifier becomes the TransactionId.
        /// </summary>
        public class Data {
            public object reader { get; set; }
            public string identifier { get; set; }
            public string groupIdentifier { get; set; }
            public string customIdentifier { get; set; }
            public object referencedTransactionIdentifier { get; set; }
            /// <summary>
            /// Deserialized as double and converted to decimal only in the mapper, where it is
            /// rounded to two places.
            /// </summary>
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
        }

        public class Link {
            public string rel { get; set; }
            public string href { get; set; }
        }

        /// <summary>
        /// Top-level envelope: a status string, one data object and a list of links.
        /// </summary>
        public class RootObject {
            public string status { get; set; }
            public Data data { get; set; }
            public List<Link> links { get; set; }
        }

        /// <summary>
        /// Maps one transaction and its receipt into the payment result. jsonResponse.data and
        /// paymentDetails are dereferenced without null checks, so a response missing either of
        /// them throws NullReferenceException; a missing maskedAccount leaves the card number null and a
        /// missing verification type leaves the verification method unset.
        /// </summary>
        public static TransactionResponse ToTransactionResponse(RootObject jsonResponse, ReceiptResponse jsonReceipt, int receiptWidth, PluginLogger pluginLogger)
        {
            TransactionResponse r = new TransactionResponse();
            // Static width shared with ReceiptConstructor; it must be set before the receipt is
            // built below, since that construction call takes no width argument.
            ReceiptConstructor.ReceiptWidth = receiptWidth;
            r.AmountBreakdown = new AmountBreakdown();
            // AwayFromZero rounding: an amount of 10.125 becomes 10.13, where the default banker's
            // rounding would give 10.12.
            r.AmountBreakdown.TotalAmount = decimal.Round((decimal)jsonResponse.data.amount, 2, MidpointRounding.AwayFromZero);
            // The currency string is translated to a code by the shared currency service
            // singleton.
            r.AmountBreakdown.CurrencyCode = MelveDex.Core.CurrencyCodeService.Instance.GetCurrencyCode(jsonResponse.data.currency);
            r.Ids.EFTTransactionId = jsonResponse.data.identifier;
            // The same status string is mapped twice, once to a result code and once to an
            // authorization status.
            r.ResultCode = MappingService.GetStatusCode(jsonResponse.data.status);
            r.Ids.TransactionId = jsonResponse.data.customIdentifier;
            r.AuthorizationStatus = MappingService.GetAuthStatus(jsonResponse.data.status);
            // ToString gives the text of whatever JSON value was deserialized into the object
            // member.
            r.CardDetails.CardNumber = jsonResponse.data.paymentDetails.maskedAccount?.ToString();
            r.TransactionType = MappingService.GetTransactionType(jsonResponse?.data?.type);
            if (jsonResponse.data.paymentDetails.customerVerification?.type != null)
                r.VerificationMethod = MappingService.GetFTVerificationMethod(jsonResponse.data.paymentDetails.customerVerification.type.ToString());
            // An absent scheme leaves CardIssuer null.
            r.CardDetails.CardIssuer = jsonResponse.data.paymentDetails?.scheme?.ToString();
            // Built last, with the width set above; the receipt comes only from jsonReceipt, not
            // from this transaction's receiptDetails.
            r.CustomerReceipt = ReceiptConstructor.JsonReceiptToMelveDexReceipt(jsonReceipt, pluginLogger);
            return r;
        }
        
    }
}
