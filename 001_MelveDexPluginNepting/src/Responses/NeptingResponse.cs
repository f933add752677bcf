/*
 * Models a reply from the terminal service as plain settable properties, each tagged with
 * RespFieldNameAttribute holding its wire field name. The currency, extended result, service
 * label, input text and auth-needed fields are lists, and the rest are strings. LoginService reads
 * GlobalStatus, while InteractionService reads MessageName, MessageType, Text, NoAck and the two
 * ticket fields to steer its loop and its print questions.
 */
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Nepting.Responses
{
    internal class NeptingResponse
    {

        /// <summary>
        /// A fresh instance reports "0" for both timeouts until a value is assigned, while every
        /// other property starts null.
        /// </summary>
        public NeptingResponse()
        {
            AuthTimeout = "0";
            Timeout = "0";
        }

        /// <summary>
        /// Mirrors FieldNameAttribute on the request side but is a distinct type, so code looking
        /// for one does not match the other; only properties can carry it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class RespFieldNameAttribute : Attribute
        {
            public string Name { get; }

            public RespFieldNameAttribute(string name)
            {
                Name = name;
            }
        }

        [RespFieldName("TOKEN")]
        public string Token { get; set; }
        [RespFieldName("CURRENCY_CODE")]
        public List<string> CurrencyCode { get; set; }
        /// <summary>
        /// LoginService parses this with int.Parse and treats 1 as a successful login; an empty
        /// value or any other number ends the login with an error.
        /// </summary>
        [RespFieldName("GLOBAL_STATUS")]
        public string GlobalStatus { get; set; }
        [RespFieldName("MESSAGE_ID")]
        public string MessageID { get; set; }
        [RespFieldName("CURRENCY_ALPHA")]
        public List<string> CurrencyAlpha { get; set; }
        /// <summary>
        /// Inside the interaction loop, "PosDisplay" means text to show; any other type is handled
        /// as a question for the UI client.
        /// </summary>
        [RespFieldName("MESSAGE_TYPE")]
        public string MessageType { get; set; }
        [RespFieldName("EXTENDED_RESULT")]
        public List<string> ExntendedResult { get; set; }
        [RespFieldName("CURRENCY_FRACTION")]
        public List<string> CurrencyFraction { get; set; }
        [RespFieldName("SERVICE_LABEL")]
        public List<string> ServiceLabel { get; set; }
        [RespFieldName("TERMINAL_SN")]
        public string TerminalSN { get; set; }
        [RespFieldName("TRS_TYPE_ALLOWED")]
        public string TrsTypeAllowed { get; set; }
        /// <summary>
        /// While this is "EftRequest", InteractionService keeps answering the terminal instead of
        /// returning the reply to its caller.
        /// </summary>
        [RespFieldName("MESSAGE_NAME")]
        public string MessageName { get; set; }
        [RespFieldName("HANDWRITTEN_TICKET")]
        public string HandwrittenTicket { get; set; }
        /// <summary>
        /// A non-empty value lets HandlePrintAcknowledgment ask about printing the customer
        /// receipt; MerchantReceipt plays the same role for the merchant receipt.
        /// </summary>
        [RespFieldName("HOLDER_TICKET")]
        public string HolderTicket { get; set; }
        [RespFieldName("SMS_TICKET")]
        public string SMSTicket { get; set; }
        [RespFieldName("MERCHANT_TICKET")]
        public string MerchantReceipt { get; set; }
        [RespFieldName("APPLICATION_NAME")]
        public string ApplicationName { get; set; }
        [RespFieldName("SCHEME")]
        public string Scheme { get; set; }
        [RespFieldName("ENTRY_MODE")]
        public string EntryMode { get; set; }
        [RespFieldName("TEST_INDICATOR")]
        public string TestIndicator { get; set; }
        [RespFieldName("SIGNATURE_REQUIRED")]
        public string SignatureRequired { get; set; }
        [RespFieldName("AUTHORIZATION_NUMBER")]
        public string AuthorizationNumber { get; set; }
        [RespFieldName("AUTH_RESPONSE_CODE")]
        public string AuthResponseCode { get; set; }
        [RespFieldName("POS_FINAL_AMOUNT")]
        public string POSFinalAmount { get; set; }
        [RespFieldName("TIPS_AMOUNT")]
        public string TipsAmount { get; set; }
        [RespFieldName("LOCAL_TIMESTAMP")]
        public string LocalTimestamp { get; set; }
        [RespFieldName("MERCHANT_TRS_ID")]
        public string MerchantTRSId { get; set; }
        [RespFieldName("MERCHANT_PRIVATE_DATA")]
        public string MerchantPrivateData { get; set; }
        [RespFieldName("RESERVATION_ID")]
        public string ReservationId { get; set; }
        [RespFieldName("TRS_ADVICE_IDENTIFIER")]
        public string TRSAdviceIdentifier { get; set; }
        [RespFieldName("MERCHANT_LABEL")]
        public string MerchantLabel { get; set; }
        [RespFieldName("OFFLINE_TRS_COUNT")]
        public string OfflineTransactionCount { get; set; }
        [RespFieldName("OFFLINE_TRS_BLOCKED")]
        public string OfflineTransactionBlocked { get; set; }
        [RespFieldName("CARD_TOKEN")]
        public string CardToken { get; set; }
        [RespFieldName("MASKED_ACCOUNT_IDENTIFIER")]
        public string MaskedAccountIdentifier { get; set; }
        [RespFieldName("EXPIRATION_DATE")]
        public string ExpirationDate { get; set; }
        [RespFieldName("AID")]
        public string AID { get; set; }
        [RespFieldName("AUTHENT_ID1")]
        public string AuthentId1 { get; set; }
        [RespFieldName("AUTHENT_ID2")]
        public string AuthentId2 { get; set; }
        [RespFieldName("AUTHENT_SIGN")]
        public string AuthentSign { get; set; }
        /// <summary>
        /// Shown through PublishProgressUpdate when the message type is "PosDisplay".
        /// </summary>
        [RespFieldName("TEXT")]
        public string Text { get; set; }
        [RespFieldName("TIMEOUT")]
        public string Timeout { get; set; }
        [RespFieldName("AUTH_TIMEOUT")]
        public string AuthTimeout { get; set; }
        [RespFieldName("INPUT_TEXT")]
        public List<string> InputText { get; set; }
        [RespFieldName("AUTH_NEEDED")]
        public List<string> AuthNeeded { get; set; }
        [RespFieldName("MESSAGE_CODE")]
        public string MessageCode { get; set; }
        /// <summary>
        /// Empty or "0" makes the interaction loop send a display acknowledgement; any other value
        /// makes it pass null instead of a request.
        /// </summary>
        [RespFieldName("NO_ACK")]
        public string NoAck { get; set; }
        [RespFieldName("ECHO_TEXT")]
        public string EchoText { get; set; }
        [RespFieldName("ECHO_MESSAGE_CODE")]
        public string EchoMessageCode { get; set; }
        [RespFieldName("MIN_LENGTH")]
        public string MinLength { get; set; }
        [RespFieldName("MAX_LENGTH")]
        public string MaxLength { get; set; }
    }
}
