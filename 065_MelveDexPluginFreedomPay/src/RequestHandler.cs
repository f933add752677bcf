/*
 * Turns domain payment requests into serialized POSRequest XML strings, one public builder per
 * terminal operation (sale, refund, void, cancel, auth, capture, voice auth, token and gift card
 * calls). Most builders first fill an empty MerchantOrderId on the caller's own request object and
 * then call CreateRequest. CreateRequest writes the amount, terminal and selling-system
 * identifiers from settings, invoice or hotel folio fields, and token, partial and DCC flags. Each
 * builder then appends its RequestType and operation-specific elements, removing any element
 * CreateRequest already wrote before re-adding it. Purchase and auth paths then run
 * CheckTokenFields before Level3Data, so billing fields and line items end the document.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.FreedomPay.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MelveDex.Plugin.FreedomPay
{
    /// <summary>
    /// Stateless helper: every member is static and each call builds a new document, so calls do
    /// not depend on each other except through the request objects they modify.
    /// </summary>
    internal class RequestHandler
    {
        /// <summary>
        /// Mutates purchaseRequest.MerchantOrderId when it is empty, so the caller sees the
        /// generated code afterwards. Unlike CreateAuthRequest, CheckTokenFields runs here even
        /// when the request carries no token; it adds elements only for the InitiatorReason and
        /// TokenType values its switches handle.
        /// </summary>
        public static string CreatePurchaseRequest(PurchaseRequest purchaseRequest, ISettingsService settingsService, XElement items)
        {
            // This has to run before CreateRequest, which copies MerchantOrderId into
            // MerchantReferenceCode; a null or empty id is replaced by a six-digit random code.
            if (string.IsNullOrEmpty(purchaseRequest.MerchantOrderId))
            {
                purchaseRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(purchaseRequest, settingsService);

            // RequestType is appended after all of CreateRequest's elements; CheckTokenFields may
            // later replace it with DelayedCharges or NoShow.
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Sale"));

            if (purchaseRequest.TenderType == TenderType.GiftCard)
            {
                // Because CardType "gc" is added before CheckTokenFields, a gift card purchase
                // whose token reason is Unscheduled also receives CommerceIndicator "unscheduled".
                fpRequest.Element("POSRequest").Add(new XElement("CardType", "gc"));
            }
            // Token fields come before Level3Data, so customer, billing and line item elements
            // follow them in the output.
            fpRequest = CheckTokenFields(fpRequest, purchaseRequest);
            fpRequest = Level3Data(fpRequest, purchaseRequest, items);
            return fpRequest.ToString();
        }

        /// <summary>
        /// Like the purchase builder, this fills an empty MerchantOrderId on the caller's object
        /// before CreateRequest reads it. No Level3Data is added, so the items argument is not
        /// used.
        /// </summary>
        public static string CreateRefundRequest(RefundRequest refundRequest, ISettingsService settingsService, XElement items)
        {
            if (string.IsNullOrEmpty(refundRequest.MerchantOrderId))
            {
                refundRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(refundRequest, settingsService);

            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Refund"));
            // Requires a non-null TokenData. A non-empty token value is sent as CardNumber with
            // CardType "token" (the enum name in lower case). Otherwise the refund refers to the
            // original transaction through RequestId, using OriginalIds.EFTTransactionId.
            if (!string.IsNullOrEmpty(refundRequest.TokenData.Value))
            {
                fpRequest.Element("POSRequest").Add(new XElement("CardNumber", refundRequest.TokenData.Value));
                fpRequest.Element("POSRequest").Add(new XElement("CardType", TenderType.Token.ToString().ToLower()));
            }
            else
            {
                fpRequest.Element("POSRequest").Add(new XElement("RequestId", refundRequest.OriginalIds.EFTTransactionId));
            }
            // A non-empty Hotel_FolioNumber entry in AdditionalData overrides the folio that
            // CreateRequest wrote from TransactionId for hotel requests. Removing it first leaves
            // a single folio element, now placed at the end.
            if (!string.IsNullOrEmpty(refundRequest.AdditionalData?.Find(x => x.Key == "Hotel_FolioNumber")?.Value.ToString()))
            {
                fpRequest.Element("POSRequest")?.Element("Hotel_FolioNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", refundRequest.AdditionalData.Find(x => x.Key == "Hotel_FolioNumber")?.Value.ToString()));
            }

            return fpRequest.ToString();
        }

        /// <summary>
        /// Copies the amounts, ids, card details and additional data of the last response into a
        /// new void. TransactionId is a fresh eight-digit random number from 10000000 to 99999998,
        /// because Next excludes its upper bound. MerchantOrderId is taken from the original ids.
        /// </summary>
        public static VoidRequest CreateVoidLastPurchaseRequest(TransactionResponse lastTransactionResponse)
        {
            Random random = new Random();
            return new VoidRequest()
            {
                TransactionId = random.Next(10000000, 99999999).ToString(),
                AmountBreakdown = lastTransactionResponse.AmountBreakdown,
                OriginalIds = lastTransactionResponse.Ids,
                CardDetails = lastTransactionResponse.CardDetails,
                MerchantOrderId = lastTransactionResponse.Ids.MerchantOrderId,
                AdditionalData = lastTransactionResponse.AdditionalData
            };
        }

        /// <summary>
        /// Unlike the sale and refund builders, this does not fill an empty MerchantOrderId,
        /// because the MerchantReferenceCode that CreateRequest writes from it is replaced further
        /// down.
        /// </summary>
        public static string CreateVoidRequest(VoidRequest voidRequest, ISettingsService settingsService)
        {
            var fpRequest = CreateRequest(voidRequest, settingsService);
            // When the original TransactionId is known, it replaces the InvoiceNumber that
            // CreateRequest built from the void's own TransactionId. When it is null, that
            // InvoiceNumber is kept. For hotel requests CreateRequest wrote a folio instead, so
            // the Remove finds nothing and the InvoiceNumber is added fresh.
            if (voidRequest.OriginalIds.TransactionId != null)
            {
                fpRequest.Element("POSRequest")?.Element("InvoiceNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", voidRequest.OriginalIds.TransactionId));
            }
            // The original transaction is identified by RequestId, which carries the original
            // EFTTransactionId.
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Void"));
            fpRequest.Element("POSRequest").Add(new XElement("RequestId", voidRequest.OriginalIds.EFTTransactionId));
            // Every void receives a newly generated six-digit reference code, not the request's
            // MerchantOrderId.
            fpRequest.Element("POSRequest")?.Element("MerchantReferenceCode")?.Remove();
            fpRequest.Element("POSRequest").Add(new XElement("MerchantReferenceCode", CreateMerchantReferenceCode()));
            // A missing AutoVoidChain entry falls back to "false". "true" and "false" parse in any
            // letter case, and any other text makes Convert.ToBoolean throw a FormatException. The
            // XElement writes the bool as "true" or "false".
            fpRequest.Element("POSRequest").Add(new XElement("AutoVoidChain", Convert.ToBoolean(voidRequest.AdditionalData?.Find(x => x.Key == "AutoVoidChain")?.Value.ToString() ?? "false")));
            // Same folio override as in the refund builder: an explicit Hotel_FolioNumber entry
            // replaces the folio that CreateRequest derived.
            if (!string.IsNullOrEmpty(voidRequest.AdditionalData?.Find(x => x.Key == "Hotel_FolioNumber")?.Value.ToString()))
            {
                fpRequest.Element("POSRequest")?.Element("Hotel_FolioNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", voidRequest.AdditionalData.Find(x => x.Key == "Hotel_FolioNumber")?.Value.ToString()));
            }
            return fpRequest.ToString();
        }

        /// <summary>
        /// Sends only the common fields plus RequestType Cancel. No token handling or Level3 data
        /// is added, although an empty MerchantOrderId is still filled on the caller's object.
        /// </summary>
        public static string CancelPurchaseRequest(PurchaseRequest purchaseRequest, ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(purchaseRequest.MerchantOrderId))
            {
                purchaseRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(purchaseRequest, settingsService);
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Cancel"));
            return fpRequest.ToString();
        }

        /// <summary>
        /// Token fields are added only when IsTokenRequest reports a known Initiator. Purchases
        /// without a token therefore skip CheckTokenFields entirely, including its TokenType
        /// handling.
        /// </summary>
        public static string CreateAuthRequest(PurchaseRequest authRequest, ISettingsService settingsService, XElement items)
        {
            if (string.IsNullOrEmpty(authRequest.MerchantOrderId))
            {
                authRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(authRequest, settingsService);
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Auth"));
            if (IsTokenRequest(authRequest))
            {
                fpRequest = CheckTokenFields(fpRequest, authRequest);
            }
            fpRequest = Level3Data(fpRequest, authRequest, items);
            return fpRequest.ToString();
        }

        /// <summary>
        /// Sent as another Auth linked to the original by RequestId. Token fields are not
        /// re-applied; only the common fields, the hotel folio and the Level3 data are added.
        /// </summary>
        public static string CreateUpdatePreAuthRequest(PurchaseRequest authRequest, ISettingsService settingsService, XElement items)
        {
            if (string.IsNullOrEmpty(authRequest.MerchantOrderId))
            {
                authRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(authRequest, settingsService);
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Auth"));
            fpRequest.Element("POSRequest").Add(new XElement("RequestId", authRequest.OriginalIds.EFTTransactionId));
            // The comparison is exact and case-sensitive, so only the value "hotel" triggers the
            // replacement. The folio then becomes the original TransactionId rather than this
            // request's TransactionId, which CreateRequest had used.
            if (authRequest.AdditionalData?.Find(x => x.Key == "IndustryType")?.Value.ToString() == "hotel")
            {
                fpRequest.Element("POSRequest")?.Element("Hotel_FolioNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", authRequest.OriginalIds.TransactionId));
            }
            fpRequest = Level3Data(fpRequest, authRequest, items);
            return fpRequest.ToString();
        }

        /// <summary>
        /// Captures a pre-authorization. The original TransactionId replaces both the InvoiceNumber
        /// and, for hotel requests, the Hotel_FolioNumber. RequestId links the capture to the
        /// original EFTTransactionId.
        /// </summary>
        public static string FinalizeAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest, ISettingsService settingsService, XElement items)
        {
            if (string.IsNullOrEmpty(finalizePreAuthRequest.MerchantOrderId))
            {
                finalizePreAuthRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(finalizePreAuthRequest, settingsService);
            if (finalizePreAuthRequest.OriginalIds.TransactionId != null)
            {
                fpRequest.Element("POSRequest")?.Element("InvoiceNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", finalizePreAuthRequest.OriginalIds.TransactionId));
            }
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Capture"));
            fpRequest.Element("POSRequest").Add(new XElement("RequestId", finalizePreAuthRequest.OriginalIds.EFTTransactionId));
            // If OriginalIds.TransactionId is null, this branch still runs and leaves an empty
            // Hotel_FolioNumber element, whereas the InvoiceNumber replacement above is guarded by
            // a null check.
            if (finalizePreAuthRequest.AdditionalData?.Find(x => x.Key == "IndustryType")?.Value.ToString() == "hotel")
            {
                fpRequest.Element("POSRequest")?.Element("Hotel_FolioNumber")?.Remove();
                fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", finalizePreAuthRequest.OriginalIds.TransactionId));
            }
            fpRequest = Level3Data(fpRequest, finalizePreAuthRequest, items);
            return fpRequest.ToString();
        }

        /// <summary>
        /// An empty MerchantOrderId is not filled here. MerchantReferenceCode is overwritten with
        /// the original MerchantOrderId, so the cancel carries the same reference as the
        /// pre-authorization it targets.
        /// </summary>
        public static string CancelPreAuthRequest(VoidRequest cancelPreAuthRequest, ISettingsService settingsService, XElement items)
        {
            var fpRequest = CreateRequest(cancelPreAuthRequest, settingsService);
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Cancel"));
            fpRequest.Element("POSRequest")?.Element("MerchantReferenceCode")?.Remove();
            fpRequest.Element("POSRequest").Add(new XElement("MerchantReferenceCode", cancelPreAuthRequest.OriginalIds.MerchantOrderId));
            return Level3Data(fpRequest, cancelPreAuthRequest, items).ToString();
        }

        /// <summary>
        /// This builder does not use CreateRequest, so its elements are set here. ChargeAmount is
        /// sent unrounded. ClientEnvironment is the bare version, without the "MelveDex " prefix
        /// that the other builders add. With no AdditionalData, neither InvoiceNumber nor
        /// Hotel_FolioNumber is sent.
        /// </summary>
        public static string CreateVoiceAuthRequest(Verification verification, TransactionIdentification ids, FreedomPayRequest freedomPayRequest, ISettingsService settingsService)
        {
            var fpRequest = new XDocument(new XElement("POSRequest"));
            fpRequest.Element("POSRequest").Add(new XElement("ChargeAmount", freedomPayRequest.Amount.ToString(CultureInfo.InvariantCulture)));
            fpRequest.Element("POSRequest").Add(new XElement("ClientEnvironment", settingsService.GetValueString(SettingType.Version)));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemName", "LS Central"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemVersion", settingsService.GetValueString(SettingType.SoftwareVersion)));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareName", "MelveDex"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareVersion", settingsService.GetValueString(SettingType.Version)));
            fpRequest.Element("POSRequest").Add(new XElement("TerminalId", settingsService.GetValueString(SettingType.TerminalID)));
            fpRequest.Element("POSRequest").Add(new XElement("StoreId", settingsService.GetValueString(SettingType.MerchantID)));
            fpRequest.Element("POSRequest").Add(new XElement("LaneId", settingsService.GetValueInt(SettingType.LaneId)));
            fpRequest.Element("POSRequest").Add(new XElement("MerchantReferenceCode", CreateMerchantReferenceCode()));
            fpRequest.Element("POSRequest").Add(new XElement("WorkstationId", settingsService.GetValueString(SettingType.POSId)));
            // RequestType comes from the caller's FreedomPayRequest instead of being fixed as in
            // the other builders, and the verbal approval code travels as VerbalAuthCode.
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", freedomPayRequest.RequestType));
            fpRequest.Element("POSRequest").Add(new XElement("VerbalAuthCode", verification.Value.ToString()));
            // The hotel and stay-detail logic repeats CreateRequest's, except that the folio or
            // invoice number comes from the ids argument instead of a request object.
            if (freedomPayRequest.AdditionalData != null)
            {
                if (freedomPayRequest.AdditionalData.Find(x => x.Key == "IndustryType")?.Value.ToString() == "hotel")
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", ids.TransactionId));
                    fpRequest.Element("POSRequest").Add(new XElement("IndustryType", freedomPayRequest.AdditionalData.Find(x => x.Key == "IndustryType")?.Value.ToString()));
                }
                else
                {
                    fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", ids.TransactionId));
                }
                // The four stay fields are each sent whenever their entry exists and is non-empty,
                // whatever the IndustryType.
                if (!string.IsNullOrEmpty(freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_CheckInDate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_CheckInDate", freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_CheckInDate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_CheckOutDate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_CheckOutDate", freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_CheckOutDate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_RoomRate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_RoomRate", freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_RoomRate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_RoomTax")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_RoomTax", freedomPayRequest.AdditionalData.Find(x => x.Key == "Hotel_RoomTax")?.Value.ToString()));
                }
            }
            return fpRequest.ToString();
        }

        /// <summary>
        /// Builds a zero-amount Auth that carries the configured TokenType. It does not use
        /// CreateRequest, so partial, DCC, tip, tax, MOTO and hotel fields are never sent. The
        /// reference code is always newly generated.
        /// </summary>
        public static string CreateTokenRequest(TokenRequest tokenRequest, ISettingsService settingsService)
        {
            var fpRequest = new XDocument(new XElement("POSRequest"));
            // The int 0 serializes as "0", with no decimal places.
            fpRequest.Element("POSRequest").Add(new XElement("ChargeAmount", 0));
            fpRequest.Element("POSRequest").Add(new XElement("ClientEnvironment", "MelveDex " + settingsService.GetValueString(SettingType.Version)));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemName", "LS Central"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemVersion", settingsService.GetValueString(SettingType.SoftwareVersion)));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareName", "MelveDex"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareVersion", settingsService.GetValueString(SettingType.Version)));
            fpRequest.Element("POSRequest").Add(new XElement("TerminalId", settingsService.GetValueString(SettingType.TerminalID)));
            fpRequest.Element("POSRequest").Add(new XElement("StoreId", settingsService.GetValueString(SettingType.MerchantID)));
            fpRequest.Element("POSRequest").Add(new XElement("LaneId", settingsService.GetValueInt(SettingType.LaneId)));
            // The caller's TransactionId is sent unconditionally as InvoiceNumber; there is no
            // hotel folio variant here.
            fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", tokenRequest.TransactionId));
            fpRequest.Element("POSRequest").Add(new XElement("MerchantReferenceCode", CreateMerchantReferenceCode()));
            fpRequest.Element("POSRequest").Add(new XElement("WorkstationId", settingsService.GetValueString(SettingType.POSId)));
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Auth"));
            fpRequest.Element("POSRequest").Add(new XElement("TokenType", settingsService.GetValueInt(SettingType.TokenType)));
            return fpRequest.ToString();
        }

        /// <summary>
        /// The four gift card builders differ only in RequestType and in Deactivate dropping
        /// ChargeAmount. Each fills an empty MerchantOrderId on the caller's object and tags the
        /// request with CardType "gc".
        /// </summary>
        internal static string CreateActivateGiftCardRequest(GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(giftCardRequest.MerchantOrderId))
            {
                giftCardRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(giftCardRequest, settingsService);

            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Activate"));
            fpRequest.Element("POSRequest").Add(new XElement("CardType", "gc"));
            return fpRequest.ToString();
        }

        public static string CreateAddValueGiftCardRequest(GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(giftCardRequest.MerchantOrderId))
            {
                giftCardRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(giftCardRequest, settingsService);

            // Reload adds value to the card; ChargeAmount from CreateRequest carries the amount.
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Reload"));
            fpRequest.Element("POSRequest").Add(new XElement("CardType", "gc"));
            return fpRequest.ToString();
        }

        public static string CreateBalanceInquiryGiftCardRequest(GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(giftCardRequest.MerchantOrderId))
            {
                giftCardRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(giftCardRequest, settingsService);

            // Inquiry still sends the rounded ChargeAmount built from the request's total.
            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Inquiry"));
            fpRequest.Element("POSRequest").Add(new XElement("CardType", "gc"));
            return fpRequest.ToString();
        }

        public static string CreateDeactivateGiftCardRequest(GiftCardRequest giftCardRequest, ISettingsService settingsService)
        {
            if (string.IsNullOrEmpty(giftCardRequest.MerchantOrderId))
            {
                giftCardRequest.MerchantOrderId = CreateMerchantReferenceCode();
            }
            var fpRequest = CreateRequest(giftCardRequest, settingsService);

            fpRequest.Element("POSRequest").Add(new XElement("RequestType", "Deactivate"));
            fpRequest.Element("POSRequest").Add(new XElement("CardType", "gc"));
            // Deactivate sends no amount. The null-conditional keeps this from throwing, although
            // CreateRequest always writes ChargeAmount.
            fpRequest.Element("POSRequest").Element("ChargeAmount")?.Remove();
            return fpRequest.ToString();
        }

        /// <summary>
        /// Requires non-null AmountBreakdown and TokenData, while AdditionalData may be null.
        /// Elements appear in the order of these Add calls, and callers append theirs afterwards,
        /// so anything a caller overrides must be removed and re-added.
        /// </summary>
        private static XDocument CreateRequest(BaseRequest request, ISettingsService settingsService)
        {
            var fpRequest = new XDocument(new XElement("POSRequest"));
            // The total is rounded to two places with Math.Round's default midpoint-to-even rule,
            // so 10.125 becomes 10.12 and 10.135 becomes 10.14. Invariant culture keeps the
            // decimal point regardless of the machine locale.
            fpRequest.Element("POSRequest").Add(new XElement("ChargeAmount", RoundAmount(request.AmountBreakdown.TotalAmount).ToString(CultureInfo.InvariantCulture)));
            fpRequest.Element("POSRequest").Add(new XElement("ClientEnvironment", "MelveDex " + settingsService.GetValueString(SettingType.Version)));
            fpRequest.Element("POSRequest").Add(new XElement("TerminalId", settingsService.GetValueString(SettingType.TerminalID)));
            fpRequest.Element("POSRequest").Add(new XElement("StoreId", settingsService.GetValueString(SettingType.MerchantID)));
            fpRequest.Element("POSRequest").Add(new XElement("LaneId", settingsService.GetValueInt(SettingType.LaneId)));
            fpRequest.Element("POSRequest").Add(new XElement("MerchantReferenceCode", request.MerchantOrderId));
            fpRequest.Element("POSRequest").Add(new XElement("WorkstationId", settingsService.GetValueString(SettingType.POSId)));
			fpRequest.Element("POSRequest").Add(new XElement("SellingSystemName", "LS Central"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemVersion", settingsService.GetValueString(SettingType.SoftwareVersion)));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareName", "MelveDex"));
            fpRequest.Element("POSRequest").Add(new XElement("SellingSystemMiddlewareVersion", settingsService.GetValueString(SettingType.Version)));
            // MOTO tenders are marked with CommerceIndicator "moto". CheckTokenFields may add
            // another CommerceIndicator later.
            if (request.TenderType == TenderType.MOTO)
            {
                fpRequest.Element("POSRequest").Add(new XElement("CommerceIndicator", "moto"));
            }
            // The AllowPartial and EnableDCC settings apply to every request built here,
            // regardless of operation type.
            if (settingsService.GetValueBool(SettingType.AllowPartial))
            {
                fpRequest.Element("POSRequest").Add(new XElement("AllowPartial", "Y"));
            }
            // Tip and tax are sent only when positive, and unlike ChargeAmount they are not
            // rounded; a zero or negative amount omits the element.
            if (request.AmountBreakdown.TipAmount > 0)
            {
                fpRequest.Element("POSRequest").Add(new XElement("TipAmount", request.AmountBreakdown.TipAmount.ToString(CultureInfo.InvariantCulture)));
            }
            if (request.AmountBreakdown.TaxAmount > 0)
            {
                fpRequest.Element("POSRequest").Add(new XElement("TaxAmount", request.AmountBreakdown.TaxAmount.ToString(CultureInfo.InvariantCulture)));
            }
            // Any known Initiator adds the configured TokenType. A token value is needed only for
            // CardNumber and CardType "token"; with an empty value, TokenType alone is sent.
            if (request.TokenData.Initiator != Initiator.Unknown)
            {
                if (!string.IsNullOrEmpty(request.TokenData.Value))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("CardNumber", request.TokenData.Value));
                    fpRequest.Element("POSRequest").Add(new XElement("CardType", "token"));
                }
                fpRequest.Element("POSRequest").Add(new XElement("TokenType", settingsService.GetValueInt(SettingType.TokenType)));
            }
            if (settingsService.GetValueBool(SettingType.EnableDCC))
            {
                fpRequest.Element("POSRequest").Add(new XElement("UseDCC", "Y"));
            }
            // When IndustryType is "hotel", the transaction id goes into Hotel_FolioNumber instead
            // of InvoiceNumber. In every other case, including null AdditionalData, it is sent as
            // InvoiceNumber.
            if (request.AdditionalData != null)
            {
                if (request.AdditionalData.Find(x => x.Key == "IndustryType")?.Value.ToString() == "hotel")
                {
                    fpRequest.Element("POSRequest").Add(new XElement("IndustryType", request.AdditionalData.Find(x => x.Key == "IndustryType")?.Value.ToString()));
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_FolioNumber", request.TransactionId));
                }
                else
                {
                    fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", request.TransactionId));
                }
                // Each stay field is sent when its entry is present and non-empty, whatever the
                // IndustryType.
                if (!string.IsNullOrEmpty(request.AdditionalData.Find(x => x.Key == "Hotel_CheckInDate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_CheckInDate", request.AdditionalData.Find(x => x.Key == "Hotel_CheckInDate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(request.AdditionalData.Find(x => x.Key == "Hotel_CheckOutDate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_CheckOutDate", request.AdditionalData.Find(x => x.Key == "Hotel_CheckOutDate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(request.AdditionalData.Find(x => x.Key == "Hotel_RoomRate")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_RoomRate", request.AdditionalData.Find(x => x.Key == "Hotel_RoomRate")?.Value.ToString()));
                }
                if (!string.IsNullOrEmpty(request.AdditionalData.Find(x => x.Key == "Hotel_RoomTax")?.Value.ToString()))
                {
                    fpRequest.Element("POSRequest").Add(new XElement("Hotel_RoomTax", request.AdditionalData.Find(x => x.Key == "Hotel_RoomTax")?.Value.ToString()));
                }
            }
            else
            {
                fpRequest.Element("POSRequest").Add(new XElement("InvoiceNumber", request.TransactionId));
            }
            return fpRequest;
        }

        /// <summary>
        /// Values with two or fewer decimal places are returned unchanged and are not padded, so
        /// 12.5 is still written as "12.5".
        /// </summary>
        private static decimal RoundAmount(decimal amount)
        {
            return Math.Round(amount, 2);
        }

        /// <summary>
        /// Next's upper bound is exclusive, so codes range from 100000 to 999999 and always have
        /// six digits. A new Random is created on each call.
        /// </summary>
        private static string CreateMerchantReferenceCode()
        {
            Random random = new Random();
            return random.Next(100000, 1000000).ToString();
        }

        /// <summary>
        /// Expects the RequestType element already in place, because the DelayedCharges and NoShow
        /// cases replace it. The InitiatorReason switch and the TokenType switch both run, so one
        /// request can gain elements from each.
        /// </summary>
        private static XDocument CheckTokenFields(XDocument fpRequest, PurchaseRequest purchaseRequest)
        {
            if (purchaseRequest.TokenData != null)
            {
                switch (purchaseRequest.TokenData.InitiatorReason)
                {
                    case MelveDex.Domain.EFT.Token.Enums.InitiatorReason.Recurring:
                        fpRequest.Element("POSRequest").Add(new XElement("Recurring", "true"));
                        // Descendants searches the whole document; CardNumber is present only when
                        // CreateRequest sent a token value. Recurring is added in every case,
                        // while CommerceIndicator "recurring" is added only alongside a card
                        // number.
                        if (fpRequest.Descendants("CardNumber").Any())
                        {
                            fpRequest.Element("POSRequest").Add(new XElement("CommerceIndicator", purchaseRequest.TokenData.InitiatorReason.ToString().ToLower()));
                        }
                        break;
                    // Requires a non-null Installments. With NumberOfInstallments 3 and
                    // CurrentInstallmentIndex 2, this sends InstallmentCount "3" and
                    // InstallmentNumber "2", plus CommerceIndicator "moto" or "retail" depending
                    // on the tender type.
                    case MelveDex.Domain.EFT.Token.Enums.InitiatorReason.Installments:
                        fpRequest.Element("POSRequest").Add(new XElement("Recurring", "true"));
                        fpRequest.Element("POSRequest").Add(new XElement("CommerceIndicator", GetCommerceIndicator(purchaseRequest.TenderType)));
                        fpRequest.Element("POSRequest").Add(new XElement("InstallmentCount", purchaseRequest.Installments.NumberOfInstallments.ToString()));
                        fpRequest.Element("POSRequest").Add(new XElement("InstallmentNumber", purchaseRequest.Installments.CurrentInstallmentIndex.ToString()));
                        break;
                    case MelveDex.Domain.EFT.Token.Enums.InitiatorReason.Unscheduled:
                        // Elements is called on the POSRequest root, so a CardType element added
                        // under it is matched here.
                        if (fpRequest.Element("POSRequest").Elements("CardType").Any())
                        {
                            // The indicator text is the enum name in lower case, "unscheduled".
                            fpRequest.Element("POSRequest").Add(new XElement("CommerceIndicator", purchaseRequest.TokenData.InitiatorReason.ToString().ToLower()));
                        }
                        break;
                    default:
                        break;
                }

                // Incremental and Resubmission add nothing. ReAuthorization adds CommerceIndicator
                // "reauthorization", the enum name in lower case.
                switch (purchaseRequest.TokenData.TokenType)
                {
                    case TokenType.Incremental:
                        break;
                    case TokenType.Resubmission:
                        break;
                    case TokenType.ReAuthorization:
                        fpRequest.Element("POSRequest")?.Add(new XElement("CommerceIndicator", purchaseRequest.TokenData.TokenType.ToString().ToLower()));
                        break;
                    case TokenType.DelayedCharges:
                        // Removing the existing Sale or Auth type first leaves exactly one
                        // RequestType, which now sits at the end of the document.
                        fpRequest.Element("POSRequest").Element("RequestType")?.Remove();
                        fpRequest.Element("POSRequest")?.Add(new XElement("RequestType", "DelayedCharges"));
                        break;
                    case TokenType.NoShow:
                        fpRequest.Element("POSRequest").Element("RequestType")?.Remove();
                        fpRequest.Element("POSRequest").Add(new XElement("RequestType", "NoShow"));
                        break;
                    default:
                        break;
                }
            }
            return fpRequest;
        }

        /// <summary>
        /// Any tender other than MOTO, including gift cards and tokens, maps to "retail".
        /// </summary>
        private static string GetCommerceIndicator(TenderType tenderType)
        {
            if (tenderType == TenderType.MOTO)
            {
                return "moto";
            }
            return "retail";
        }

        /// <summary>
        /// Uses the same test as CreateRequest's token block, so the two always agree on whether a
        /// request is token-based. A null TokenData would throw here.
        /// </summary>
        private static bool IsTokenRequest(PurchaseRequest request)
        {
            if (request.TokenData.Initiator != Initiator.Unknown)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Customer and billing fields are added only for a non-empty AdditionalData, each one only
        /// if its entry has a value. The lineItems element is appended as given after them, so it
        /// is the last child; a null element adds nothing.
        /// </summary>
        private static XDocument Level3Data(XDocument fpRequest, BaseRequest baseRequest, XElement lineItems)
        {
            if (baseRequest.AdditionalData != null && baseRequest.AdditionalData.Count > 0)
            {
                AddValueIfPresent(ref fpRequest, "CustomerId", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_FirstName", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_LastName", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_Street1", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_City", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_State", baseRequest.AdditionalData);
                AddValueIfPresent(ref fpRequest, "BillTo_PostalCode", baseRequest.AdditionalData);
            }
            if (lineItems != null)
            {
                fpRequest.Element("POSRequest")?.Add(lineItems);
            }

            return fpRequest;
        }

        /// <summary>
        /// The element name equals the key, and List.Find uses the first entry with that key. A
        /// missing entry or an empty value adds nothing. The document is modified in place, never
        /// replaced, so the ref does not change the caller's reference.
        /// </summary>
        internal static void AddValueIfPresent(ref XDocument fpRequest, string key, List<AdditionalData> additionalData)
        {
            if (!string.IsNullOrEmpty(additionalData.Find(x => x.Key == key)?.Value.ToString()))
            {
                fpRequest.Element("POSRequest").Add(new XElement(key, additionalData.Find(x => x.Key == key)?.Value.ToString()));
            }
        }
    }
}
