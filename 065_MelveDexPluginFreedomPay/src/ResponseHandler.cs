/*
 * Turns terminal XML replies into host response objects. Each public builder deserializes the
 * reply into a POSResponse. It then either passes it to MapToTransaction with a fixed
 * TransactionType and the configured receipt line width, or fills a GiftCardResponse directly. The
 * private helpers translate numeric error codes, decision letters, entry modes and card types into
 * host enums, and split receipt text into aligned lines. CheckErrorCode can throw EAException for
 * communication and timeout codes, which ends any builder that calls it. All methods are static
 * and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.FreedomPay.Model;
using MelveDex.Plugin.FreedomPay.Services;

namespace MelveDex.Plugin.FreedomPay
{
    internal class ResponseHandler
    {
        /// <summary>
        /// Purchase replies; the receipt width is read from settings on every call but only matters
        /// when the reply carries receipt text.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(string response,
            PurchaseRequest purchaseRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);
            TransactionType transactionType = TransactionType.Purchase;
            return MapToTransaction(posResponse, purchaseRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Refund replies use the same mapping with TransactionType.Refund; the refund request
        /// supplies the transaction id, the token fields and the fallback tax and currency.
        /// </summary>
        public static TransactionResponse CreateRefundResponse(string response, RefundRequest refundRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.Refund;
            return MapToTransaction(posResponse, refundRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Void replies, mapped with TransactionType.Void.
        /// </summary>
        public static TransactionResponse CreateVoidResponse(string response, VoidRequest voidRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.Void;
            return MapToTransaction(posResponse, voidRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Pre-authorization replies, tagged PreAuth.
        /// </summary>
        public static TransactionResponse CreateAuthResponse(string response, PurchaseRequest authRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.PreAuth;
            return MapToTransaction(posResponse, authRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Also tagged PreAuth, so an update reply cannot be told apart from a new
        /// pre-authorization by TransactionType alone.
        /// </summary>
        public static TransactionResponse CreateUpdatePreAuthResponse(string response,
            PurchaseRequest authRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.PreAuth;
            return MapToTransaction(posResponse, authRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Finalize replies, tagged FinalizePreAuth.
        /// </summary>
        public static TransactionResponse FinalizeAuthResponse(string response,
            FinalizePreAuthRequest finalizeAuthRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.FinalizePreAuth;
            return MapToTransaction(posResponse, finalizeAuthRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Skips MapToTransaction: the result is always Declined with a fixed retry message, and
        /// only ResultCode comes from the reply, so a communication or timeout code still throws
        /// from CheckErrorCode.
        /// </summary>
        internal static TransactionResponse CancelPurchaseResponse(string responseObject, PurchaseRequest purchaseRequest)
        {
            var cancelResponse = XmlDeserializer(responseObject);
            return new TransactionResponse(purchaseRequest)
            {
                AuthorizationStatus = AuthorizationStatus.Declined,
                TransactionType = TransactionType.Purchase,
                EftMessage = "Last transaction was cancelled, please retry transaction",
                ResultCode = CheckErrorCode(cancelResponse.ErrorCode)
            };
        }

        /// <summary>
        /// Cancelling a pre-authorization takes a VoidRequest and is tagged CancelPreAuth.
        /// </summary>
        public static TransactionResponse CreateCancelPreAuthResponse(string response, VoidRequest voidRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            TransactionType transactionType = TransactionType.CancelPreAuth;
            return MapToTransaction(posResponse, voidRequest, transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// Copies the amount and currency from the request into the reply before mapping, so
        /// TotalAmount becomes the requested amount whatever the terminal approved. A new
        /// BaseRequest is passed, so the copied currency reaches the result only when that
        /// BaseRequest's currency is Unknown.
        /// </summary>
        public static TransactionResponse CreateVoiceAuthResponse(string response,
            FreedomPayRequest freedomPayRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);
            posResponse.ApprovedAmount = freedomPayRequest.Amount;
            posResponse.Currency = freedomPayRequest.CurrencyCode.ToString();
            TransactionType transactionType = TransactionType.Purchase;
            return MapToTransaction(posResponse, new BaseRequest(), transactionType,
                settingsService.GetValueInt(SettingType
                    .ReceiptLineWidth));
        }

        /// <summary>
        /// The token request is wrapped in a BaseRequest so MapToTransaction can read its token and
        /// amount fields like any other request.
        /// </summary>
        public static TransactionResponse CreateTokenResponse(string responseObject, TokenRequest tokenRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(responseObject);

            TransactionType transactionType = TransactionType.CreateToken;
            var request = new BaseRequest(tokenRequest);
            return MapToTransaction(posResponse, request, transactionType,
                settingsService.GetValueInt(SettingType.ReceiptLineWidth));
        }

        /// <summary>
        /// Builds the response in a fixed order. Codes come first, so a throwing error code aborts
        /// before anything else is read. Then come ids, status, card, token, signature and amounts.
        /// Receipts come last because the signature-required override below depends on receipt text
        /// being present.
        /// </summary>
        private static TransactionResponse MapToTransaction(POSResponse posResponse, BaseRequest request,
            TransactionType type, int receiptWidth)
        {
            var transactionResponse = new TransactionResponse();

            // set response code
            transactionResponse.ResultCode = CheckErrorCode(posResponse.ErrorCode);
            transactionResponse.VerificationInfo = CheckVerificationInfo(posResponse.ErrorCode);
            // Code and message are joined by one space, e.g. error code 102 with message
            // "Declined" gives "102 Declined".
            transactionResponse.EftMessage = posResponse.ErrorCode.ToString() + " " + posResponse.Message;

            // TransactionId echoes the caller's request and EFTTransactionId is the reply's
            // RequestId; the timestamp is local time at mapping, formatted with the invariant
            // culture.
            transactionResponse.Ids = new TransactionIdentification
            {
                TransactionId = request.TransactionId,
                EFTTransactionId = posResponse.RequestId,
                MerchantOrderId = posResponse.MerchantReferenceCode,
                TransactionDateTime = DateTime.Now.ToString(CultureInfo.InvariantCulture)
            };

            // nameof makes the key the literal text RequestGuid.
            transactionResponse.AdditionalData.Add(new AdditionalData
            {
                Key = nameof(posResponse.RequestGuid), Value = posResponse.RequestGuid
            });

            transactionResponse.TransactionType = type;
            // Error codes 201 and 3139 take precedence over the decision letter, giving
            // WaitingForInput even when Decision is "A".
            transactionResponse.AuthorizationStatus = GetAuthorizationStatus(posResponse.Decision, posResponse.ErrorCode);
            transactionResponse.VerificationMethod = GetVerificationMethod(posResponse);
            transactionResponse.TenderType = GetTenderType(posResponse.CardType);

            transactionResponse.CardDetails = new CardDetails
            {
                CardExpiryDate = posResponse.ExpiryDate,
                CardIssuer = posResponse.Brand,
                CardNumber = posResponse.MaskedCardNumber,
                CardIssuerId = posResponse.IssuerName
            };

            // The network match is exact and case-sensitive, and it replaces the brand-based
            // issuer.
            if (posResponse.Network == "INTERAC")
            {
                transactionResponse.CardDetails.CardIssuer = "INTERAC";
            }

            // The token Id reuses the reply's RequestId, while type, initiator and reason come
            // from the request; Value stays unset unless the reply has a token.
            transactionResponse.TokenData = new TokenData
            {
                Id = posResponse.RequestId,
                TokenType = request.TokenData.TokenType,
                Initiator = request.TokenData.Initiator,
                InitiatorReason = request.TokenData.InitiatorReason
            };
            if (posResponse.Token != null)
            {
                transactionResponse.TokenData.Value = posResponse.Token;
            }

            if (posResponse.Signature != null)
            {
                transactionResponse.CustomerSignature = new Signature
                {
                    SignatureData = posResponse.Signature,
                    MimeType = posResponse.SignatureFormat
                };
            }

            // A reply tax of exactly zero falls back to the request's tax, e.g. reply 0 with
            // request 1.50 gives 1.50, while any non-zero reply tax is used as is; cashback, total
            // and tip come straight from the reply.
            transactionResponse.AmountBreakdown = new AmountBreakdown
            {
                CashbackAmount = posResponse.CashBackAmount,
                TotalAmount = posResponse.ApprovedAmount,
                TaxAmount = posResponse.TaxAmount == decimal.Zero
                    ? request.AmountBreakdown.TaxAmount
                    : posResponse.TaxAmount,
                TipAmount = posResponse.TipAmount,
                CurrencyCode = request.AmountBreakdown.CurrencyCode
            };
            transactionResponse.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;

            // The reply's currency string is looked up only when the request carried no currency,
            // so a known request currency always takes precedence over the terminal's.
            if (request.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown) // If no default currencyCode was ever passed through
            {
                transactionResponse.AmountBreakdown.CurrencyCode =
                    CurrencyCodeService.Instance.GetCurrencyCode(posResponse.Currency);
            }

            // Without receipt text both receipts stay unset and the signature check below is
            // skipped, even when the reply asks for a signature.
            if (posResponse.ReceiptText == null)
            {
                return transactionResponse;
            }

            // Customer and merchant receipts are built from the same text and differ only in
            // ReceiptType.
            transactionResponse.CustomerReceipt =
                CreateReceipt(posResponse.ReceiptText, receiptWidth, receiptType: ReceiptType.Customer);
            transactionResponse.MerchantReceipt =
                CreateReceipt(posResponse.ReceiptText, receiptWidth, receiptType: ReceiptType.Merchant);
            // An approved reply that needs a signature is held as WaitingForInput. Its
            // verification list is replaced with a single boolean signature prompt, which drops
            // any voice-authorization entry added earlier.
            if (posResponse.SignatureRequired && posResponse.Decision == "A")
            {
                transactionResponse.ResultCode = ResultCode.FurtherInformationNeeded;
                transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                transactionResponse.VerificationInfo = new List<Verification>();
                transactionResponse.VerificationInfo?.Add(new Verification
                {
                    VerificationType = VerificationType.Signature,
                    DataType = DataType.Bool,
                    DisplayText = "Please verify the signature."
                });
            }

            return transactionResponse;
        }

        /// <summary>
        /// Gift card replies bypass MapToTransaction, and the four gift builders differ only in
        /// TransactionType. ProcessId and PWCTransactionId both repeat the request's TransactionId,
        /// the currency comes only from the request, and null receipt text yields an empty customer
        /// receipt.
        /// </summary>
        public static GiftCardResponse CreateActivateGiftCardResponse(string response, GiftCardRequest giftCardRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            return new GiftCardResponse
            {
                GiftCardMessage = posResponse.Message,
                ProcessResult = GetGiftCardResultCode(posResponse),
                ResultCode = CheckErrorCode(posResponse.ErrorCode),
                ProcessId = giftCardRequest.TransactionId,
                PWCTransactionId = giftCardRequest.TransactionId,
                GiftCardTransactionId = posResponse.TransactionId,
                TenderType = giftCardRequest.TenderType,
                MaskedCardNumber = posResponse.MaskedCardNumber,
                ApprovedAmount = posResponse.ApprovedAmount,
                AvailableAmount = posResponse.AccountBalance,
                CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode,
                VerificationMethod = GetGiftCardVerificationMethod(posResponse),
                Cardholder = posResponse.NameOnCard,
                CustomerReceipt = CreateReceipt(posResponse.ReceiptText, settingsService.GetValueInt(
                    SettingType
                        .ReceiptLineWidth)),
                TransactionType = GiftCardTransactionType.Activate
            };
        }

        /// <summary>
        /// Same mapping as activation, tagged Deposit.
        /// </summary>
        public static GiftCardResponse CreateAddValueGiftCardResponse(string response, GiftCardRequest giftCardRequest,
            ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            return new GiftCardResponse
            {
                GiftCardMessage = posResponse.Message,
                ProcessResult = GetGiftCardResultCode(posResponse),
                ResultCode = CheckErrorCode(posResponse.ErrorCode),
                ProcessId = giftCardRequest.TransactionId,
                PWCTransactionId = giftCardRequest.TransactionId,
                GiftCardTransactionId = posResponse.TransactionId,
                TenderType = giftCardRequest.TenderType,
                MaskedCardNumber = posResponse.MaskedCardNumber,
                ApprovedAmount = posResponse.ApprovedAmount,
                AvailableAmount = posResponse.AccountBalance,
                CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode,
                VerificationMethod = GetGiftCardVerificationMethod(posResponse),
                Cardholder = posResponse.NameOnCard,
                CustomerReceipt = CreateReceipt(posResponse.ReceiptText, settingsService.GetValueInt(
                    SettingType
                        .ReceiptLineWidth)),
                TransactionType = GiftCardTransactionType.Deposit
            };
        }

        /// <summary>
        /// Same mapping, tagged Inquiry; AvailableAmount carries the reply's account balance.
        /// </summary>
        public static GiftCardResponse CreateBalanceInquiryGiftCardResponse(string response,
            GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            return new GiftCardResponse
            {
                GiftCardMessage = posResponse.Message,
                ProcessResult = GetGiftCardResultCode(posResponse),
                ResultCode = CheckErrorCode(posResponse.ErrorCode),
                ProcessId = giftCardRequest.TransactionId,
                PWCTransactionId = giftCardRequest.TransactionId,
                GiftCardTransactionId = posResponse.TransactionId,
                TenderType = giftCardRequest.TenderType,
                MaskedCardNumber = posResponse.MaskedCardNumber,
                ApprovedAmount = posResponse.ApprovedAmount,
                AvailableAmount = posResponse.AccountBalance,
                CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode,
                VerificationMethod = GetGiftCardVerificationMethod(posResponse),
                Cardholder = posResponse.NameOnCard,
                CustomerReceipt = CreateReceipt(posResponse.ReceiptText, settingsService.GetValueInt(
                    SettingType
                        .ReceiptLineWidth)),
                TransactionType = GiftCardTransactionType.Inquiry
            };
        }

        /// <summary>
        /// Same mapping, tagged Deactivate.
        /// </summary>
        public static GiftCardResponse CreateDeactivateGiftCardResponse(string response,
            GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            var posResponse = XmlDeserializer(response);

            return new GiftCardResponse
            {
                GiftCardMessage = posResponse.Message,
                ProcessResult = GetGiftCardResultCode(posResponse),
                ResultCode = CheckErrorCode(posResponse.ErrorCode),
                ProcessId = giftCardRequest.TransactionId,
                PWCTransactionId = giftCardRequest.TransactionId,
                GiftCardTransactionId = posResponse.TransactionId,
                TenderType = giftCardRequest.TenderType,
                MaskedCardNumber = posResponse.MaskedCardNumber,
                ApprovedAmount = posResponse.ApprovedAmount,
                AvailableAmount = posResponse.AccountBalance,
                CurrencyCode = giftCardRequest.AmountBreakdown.CurrencyCode,
                VerificationMethod = GetGiftCardVerificationMethod(posResponse),
                Cardholder = posResponse.NameOnCard,
                CustomerReceipt = CreateReceipt(posResponse.ReceiptText, settingsService.GetValueInt(
                    SettingType
                        .ReceiptLineWidth)),
                TransactionType = GiftCardTransactionType.Deactivate
            };
        }
        /// <summary>
        /// Returns an empty list rather than null for any other code, so callers can add to it; 201
        /// and 3139 add one string prompt asking for a verbal authorization code.
        /// </summary>
        private static List<Verification> CheckVerificationInfo(int errorCode)
        {
            var verificationInfo = new List<Verification>();
            if (errorCode == 201 || errorCode == 3139)
            {
                verificationInfo.Add(new Verification
                {
                    DataType = DataType.String,
                    DisplayText = "Voice Authorization needed. Please enter Verbal Authorization Code",
                    VerificationType = VerificationType.VoiceAuthentication
                });
            }

            return verificationInfo;
        }

        /// <summary>
        /// Matching is case-insensitive through ToLower, so "Credit" and "CREDIT" both give Credit;
        /// null or any other value gives Unknown.
        /// </summary>
        private static TenderType GetTenderType(string cardType)
        {
            if (cardType == null)
            {
                return TenderType.Unknown;
            }

            switch (cardType.ToLower())
            {
                case "credit":
                    return TenderType.Credit;
                case "debit":
                    return TenderType.Debit;
                case "token":
                    return TenderType.Token;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Letters are matched case-sensitively. D, E and R map to None, while null, lowercase or
        /// any unlisted letter falls through to Pending.
        /// </summary>
        private static AuthorizationStatus GetAuthorizationStatus(string decision, int errorCode)
        {
            if (errorCode == 201 || errorCode == 3139)
            {
                return AuthorizationStatus.WaitingForInput;
            }

            switch (decision)
            {
                case "A":
                    return AuthorizationStatus.Approved;
                case "B":
                    return AuthorizationStatus.Pending;
                case "C":
                    return AuthorizationStatus.Declined;
                case "D":
                    return AuthorizationStatus.None;
                case "E":
                    return AuthorizationStatus.None;
                case "R":
                    return AuthorizationStatus.None;
                default:
                    return AuthorizationStatus.Pending;
            }
        }

        /// <summary>
        /// Entry modes match exactly. "fswipe" and "swiped" share a branch whose result depends on
        /// SignatureRequired, and null or unknown modes give Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(POSResponse posResponse)
        {
            switch (posResponse.EntryMode)
            {
                case "keyed":
                    return EFTVerificationMethod.CNP;
                case "fswipe":
                case "swiped":
                    return posResponse.SignatureRequired
                        ? EFTVerificationMethod.MagneticStripeAndSignature
                        : EFTVerificationMethod.MagneticStripe;
                case "icc":
                    return EFTVerificationMethod.OnlinePIN;
                case "ricc":
                    return EFTVerificationMethod.CTL;
                case "scanned":
                    return EFTVerificationMethod.Mobile;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Only "keyed" and "swiped" are recognised, so "fswipe" and every other mode give Unknown
        /// here.
        /// </summary>
        private static GiftCardVerificationMethod GetGiftCardVerificationMethod(POSResponse posResponse)
        {
            switch (posResponse.EntryMode)
            {
                case "keyed":
                    return GiftCardVerificationMethod.Keyed;
                case "swiped":
                    return GiftCardVerificationMethod.Swiped;
                default:
                    return GiftCardVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Only error code 100 counts as approved; every other code gives Declined.
        /// </summary>
        private static GiftCardResultCode GetGiftCardResultCode(POSResponse posResponse)
        {
            if (posResponse.ErrorCode == 100)
            {
                return GiftCardResultCode.Approved;
            }

            return GiftCardResultCode.Declined;
        }

        /// <summary>
        /// Unlisted codes fall through to Error. The five device codes from 150 to 157 and 3000
        /// throw instead of returning. Every builder calls this while building its result, so the
        /// exception escapes the builder and no response is produced.
        /// </summary>
        private static ResultCode CheckErrorCode(int code)
        {
            switch (code)
            {
                case 100: // Success
                    return ResultCode.Success;
                case 3021: //GiftCard success
                    return ResultCode.Success;
                case 101: // RetryRequired
                    return ResultCode.FurtherInformationNeeded;
                case 201: // VoiceAuthCode
                    return ResultCode.FurtherInformationNeeded;
                case 3139: //error code for voice Auth Required
                    return ResultCode.FurtherInformationNeeded;
                case 102: // Fail
                    return ResultCode.Error;
                case 251: // Fail
                    return ResultCode.Error;
                case 3022: //GiftCard error
                    return ResultCode.Error;
                case 150: // DeviceOrDriverAppNotFound
                case 151: // DeviceOrDriverAppNoAccess
                case 152: // DriverAppNoAccess
                case 155: // DeviceOrDriverAppBusy
                case 157:
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure,
                        "Could not communicate with the terminal Detected client disconnection");
                case 3000:
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout,
                        "Connection to the terminal timed out Timeout Reversal");
                default:
                    return ResultCode.Error;
            }
        }

        /// <summary>
        /// Splits on "\n" only and keeps empty entries, so "A\n\nB" gives three lines with a blank
        /// middle one, and any "\r" stays inside its line. Each piece goes to AlignLine as the
        /// middle part, with empty outer parts and the configured width. Null or empty text yields
        /// a receipt with no lines.
        /// </summary>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth,
            ReceiptType receiptType = ReceiptType.Customer)
        {
            var receipt = new Receipt(receiptType);
            if (!string.IsNullOrEmpty(receiptText))
            {
                var split = receiptText.Split(new[] { "\n" }, StringSplitOptions.None);
                foreach (var s in split)
                {
                    receipt.Lines.Add(new ReceiptLine
                    {
                        Line = ReceiptService.AlignLine(string.Empty, s, string.Empty, receiptLineWidth)
                    });
                }
            }

            return receipt;
        }

        /// <summary>
        /// DtdProcessing.Prohibit makes the reader throw on any DOCTYPE, and a null XmlResolver
        /// stops external resources being fetched. XML that does not fit POSResponse makes
        /// Deserialize throw InvalidOperationException. A new serializer is built on every call.
        /// </summary>
        private static POSResponse XmlDeserializer(string xmlString)
        {
            POSResponse result;
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (var stringReader = new StringReader(xmlString))
            using (var xmlReader = XmlReader.Create(stringReader, readerSettings))
            {
                var reader = new XmlSerializer(typeof(POSResponse));
                result = (POSResponse)reader.Deserialize(xmlReader);
            }

            return result;
        }
    }
}
