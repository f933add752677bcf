/*
 * Builds the XML request strings sent to the payment terminal, with one static builder per
 * operation; each fills a PlanetPaymentRequest and passes it through SerializeToString. Merchant
 * and terminal identifiers come from the settings service on each call. Most transaction builders
 * first store an id under SaleId and the operation type under TransactionType in the key-value
 * store. CreateGetLastTransactionRequest and CreateCancelRequest read SaleId back, so they refer
 * to whichever builder last wrote it. SetTokenDetails fills the card-on-file fields by mapping the
 * domain token enums to the terminal's one-letter codes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.EFT.Token.Enums;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PlanetPayment.Standard.COM.Model;

namespace MelveDex.Plugin.PlanetPayment.Standard.COM
{
    internal class RequestHandler
    {
        /// <summary>
        /// Status probe that carries only the main type; it reads no settings and neither reads nor
        /// writes stored state.
        /// </summary>
        public static string CreateCheckStatusRequest()
        {
            var request = new PlanetPaymentRequest
            {
                MainType = "CheckStatus"
            };

            return SerializeToString(request);
        }

        /// <summary>
        /// Stores this TransactionId as SaleId and Sale-Terminal as the type before building, so a
        /// later last-transaction or cancel request targets this sale. The same id fills both
        /// RequesterTransRefNum and SequenceNumber.
        /// </summary>
        public static string CreatePurchaseRequest(PurchaseRequest purchaseRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), purchaseRequest.TransactionId);
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Sale-Terminal");

            // TimeStamp is local time written as 14 digits, four-digit year down to seconds, with
            // no separators and no zone.
            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftSettlementEmv",
                EftSettlementType = "Sale-Terminal",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = purchaseRequest.TransactionId,
                SequenceNumber = purchaseRequest.TransactionId,
                Amount = purchaseRequest.AmountBreakdown.TotalAmount.ToString(),
                EmvScenarioId = "DT",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            // SetTokenDetails changes and returns the same instance. It adds token, initiator,
            // card-on-file, SCA reference, MIT type and POS environment fields only where the
            // token data supplies them.
            request = SetTokenDetails(request, purchaseRequest);

            return SerializeToString(request);
        }

        /// <summary>
        /// Built like a sale but with type Refund-Terminal. The token is set inline rather than
        /// through SetTokenDetails, so no initiator, card-on-file or MIT codes are sent.
        /// </summary>
        public static string CreateRefundRequest(RefundRequest refundRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), refundRequest.TransactionId);
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Refund-Terminal");
            
            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftSettlementEmv",
                EftSettlementType = "Refund-Terminal",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = refundRequest.TransactionId,
                SequenceNumber = refundRequest.TransactionId,
                Amount = refundRequest.AmountBreakdown.TotalAmount.ToString(),
                EmvScenarioId = "DT",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            // A separately supplied Token is sent only when TokenData.Value is also non-null, and
            // then it replaces the value copied from TokenData. When TokenData.Value is null, no
            // token is sent even if Token is set.
            if (refundRequest.TokenData.Value != null)
            {
                request.Token = refundRequest.TokenData.Value; 
                if (refundRequest.Token != null)
                {
                    request.Token = refundRequest.Token;
                }
            }

            return SerializeToString(request);
        }

        /// <summary>
        /// A void points back to the original transaction: SaleId and RequesterTransRefNum take the
        /// original EFT transaction id, and SequenceNumber is the void's own id. Later
        /// last-transaction or cancel requests therefore refer to the original transaction.
        /// </summary>
        public static string CreateVoidRequest(VoidRequest voidRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), voidRequest.OriginalIds.EFTTransactionId);

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftSettlementEmv",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = voidRequest.OriginalIds.EFTTransactionId,
                SequenceNumber = voidRequest.TransactionId,
                Amount = voidRequest.AmountBreakdown.TotalAmount.ToString(),
                EmvScenarioId = "DT",
                EftSettlementType = "Sale-Reversal",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };


            // AdditionalId picks the reversal type; the three values matched are the
            // EftSettlementType strings sent by the sale, refund and completion builders. For any
            // other value the request keeps Sale-Reversal from the initializer, and the stored
            // TransactionType stays as the previous builder wrote it.
            if (voidRequest.OriginalIds.AdditionalId == "Sale-Terminal")
            {
                keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Sale-Reversal");
                request.EftSettlementType = "Sale-Reversal";
            }
            else if (voidRequest.OriginalIds.AdditionalId == "Refund-Terminal")
            {
                keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Refund-Reversal");
                request.EftSettlementType = "Refund-Reversal";
            }
            else if (voidRequest.OriginalIds.AdditionalId == "Completion-Terminal")
            {
                keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Completion-Reversal");
                request.EftSettlementType = "Completion-Reversal";
            }

            return SerializeToString(request);
        }

        /// <summary>
        /// Pre-authorisation uses the authorization main type with PreAuth-Terminal and otherwise
        /// mirrors the sale builder, including the call to SetTokenDetails.
        /// </summary>
        public static string CreatePreAuthRequest(PurchaseRequest preAuthRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), (preAuthRequest.TransactionId));
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "PreAuth-Terminal");

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftAuthorizationEmv",
                EftAuthorizationType = "PreAuth-Terminal",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = preAuthRequest.TransactionId,
                SequenceNumber = preAuthRequest.TransactionId,
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                Amount = preAuthRequest.AmountBreakdown.TotalAmount.ToString(),
                EmvScenarioId = "DT",
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            request = SetTokenDetails(request, preAuthRequest);

            return SerializeToString(request);
        }

        /// <summary>
        /// Top-up of an existing pre-authorisation: RequesterTransRefNum points at the original EFT
        /// transaction, SequenceNumber is the new id, and MITType is fixed to "T", the same code
        /// GetMITType gives Incremental.
        /// </summary>
        public static string CreateUpdatePreAuthRequest(PurchaseRequest updatePreAuthRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), updatePreAuthRequest.TransactionId);
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "TopUp");

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftAuthorizationEmv",
                EftAuthorizationType = "TopUp",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = updatePreAuthRequest.OriginalIds.EFTTransactionId,
                SequenceNumber = updatePreAuthRequest.TransactionId,
                Amount = updatePreAuthRequest.AmountBreakdown.TotalAmount.ToString(),
                EmvScenarioId = "DT",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss"),
                MITType = "T"
            };


            // Only TokenData.Value is copied here; SetTokenDetails is not called, so initiator and
            // card-on-file fields are left out.
            if (updatePreAuthRequest.TokenData.Value != null)
            {
                request.Token = updatePreAuthRequest.TokenData.Value;
            }

            return SerializeToString(request);
        }

        /// <summary>
        /// Completion of a pre-authorisation. SaleId is stored from the original TransactionId
        /// rather than its EFT id, and the original auth code goes out as BankAuthCode with
        /// AuthCodeInputMethod "A".
        /// </summary>
        public static string CreateFinalizePreAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), finalizePreAuthRequest.OriginalIds.TransactionId);
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "Completion-Terminal");

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftSettlementEmv",
                EftSettlementType = "Completion-Terminal",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = finalizePreAuthRequest.OriginalIds.EFTTransactionId,
                SequenceNumber = finalizePreAuthRequest.TransactionId,
                Amount = finalizePreAuthRequest.AmountBreakdown.TotalAmount.ToString(),
                Token = string.IsNullOrEmpty(finalizePreAuthRequest.Token) ? finalizePreAuthRequest.TokenData.Value : finalizePreAuthRequest.Token,
                BankAuthCode = finalizePreAuthRequest.OriginalIds.AuthCode,
                EmvScenarioId = "DT",
                AuthCodeInputMethod = "A",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            // A throwaway PurchaseRequest carries only TokenData and TenderType so SetTokenDetails
            // can be reused. SetTokenDetails writes TokenData.Value into Token whenever that value
            // is non-empty, so the Token chosen in the initializer is kept only when
            // TokenData.Value is empty.
            request = SetTokenDetails(request, new PurchaseRequest() { TokenData = finalizePreAuthRequest.TokenData, TenderType = finalizePreAuthRequest.TenderType });

            // Card number and expiry are sent only when a card number is present, and the expiry
            // is copied along with it.
            if (!string.IsNullOrEmpty(finalizePreAuthRequest.CardDetails.CardNumber))
            {
                request.CardNumber = finalizePreAuthRequest.CardDetails.CardNumber;
                request.CardExpiryDate = finalizePreAuthRequest.CardDetails.CardExpiryDate;
            }

            return SerializeToString(request);
        }

        /// <summary>
        /// Pre-auth cancel stores the original EFT id as SaleId and leaves TransactionType as it
        /// was. It sends no terminal id, scenario id or token.
        /// </summary>
        public static string CreateCancelPreAuthRequest(VoidRequest voidRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), voidRequest.OriginalIds.EFTTransactionId);

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftAuthorizationEmv",
                SequenceNumber = voidRequest.TransactionId,
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = voidRequest.OriginalIds.EFTTransactionId,
                Amount = voidRequest.AmountBreakdown.TotalAmount.ToString(),
                EftAuthorizationType = "PreAuth-Reversal",
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            return SerializeToString(request);
        }

        /// <summary>
        /// Reads the stored SaleId into both SequenceNumber and RequesterTransRefNum; if no id was
        /// stored, both are empty strings.
        /// </summary>
        public static string CreateGetLastTransactionRequest(ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftData",
                SequenceNumber = keyValueStoreService.GetString(SettingType.SaleId.ToString(), ""),
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                RequesterTransRefNum = keyValueStoreService.GetString(SettingType.SaleId.ToString(), ""),
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            return SerializeToString(request);
        }

        /// <summary>
        /// The shift close/open request needs only the location id and time stamp, and it neither
        /// reads nor writes the key-value store.
        /// </summary>
        public static string CreateGetZReportRequest(ISettingsService settingsService)
        {
            var request = new PlanetPaymentRequest
            {
                MainType = "ShiftCloseOpen",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            return SerializeToString(request);
        }

        /// <summary>
        /// Cancels the transaction whose SaleId was stored last, sent as SequenceNumberToCancel. No
        /// time stamp is included, and an empty string is sent when nothing was stored.
        /// </summary>
        public static string CreateCancelRequest(ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            var request = new PlanetPaymentRequest
            {
                MainType = "Cancel",
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                SequenceNumberToCancel = keyValueStoreService.GetString(SettingType.SaleId.ToString(), "")
            };

            return SerializeToString(request);

        }

        /// <summary>
        /// Builds a pre-authorisation whose amount comes from the TokenPreAuthAmount setting rather
        /// than the request, with COFIndicator fixed to "P". TransInitiator is "C" only for
        /// Cardholder, so Unknown becomes "M" here, whereas SetTokenDetails leaves the field unset
        /// for Unknown.
        /// </summary>
        public static string CreateTokenRequest(TokenRequest tokenRequest, ISettingsService settingsService, KeyValueStoreService keyValueStoreService)
        {
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), (tokenRequest.TransactionId));
            keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), "PreAuth-Terminal");

            PlanetPaymentRequest request = new PlanetPaymentRequest
            {
                MainType = "EftAuthorizationEmv",
                SequenceNumber = tokenRequest.TransactionId,
                RequesterTransRefNum = tokenRequest.TransactionId,
                RequesterLocationId = settingsService.GetValueString(SettingType.MerchantID),
                Amount = settingsService.GetValueInt(SettingType.TokenPreAuthAmount).ToString(),
                EftAuthorizationType = "PreAuth-Terminal",
                EmvScenarioId = "DT",
                EmvTerminalId = settingsService.GetValueString(SettingType.TerminalID),
                TransInitiator = tokenRequest.TokenData.Initiator == Initiator.Cardholder ? "C" : "M",
                COFIndicator = "P",
                TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            return SerializeToString(request);
        }

    #region Misc methods

    /// <summary>
    /// Serialises using the request's runtime type. The empty namespace list keeps the serializer
    /// from adding xsi and xsd declarations to the root, and indentation puts each element on its
    /// own line. The XmlWriter is disposed before ToString so all its buffered output has reached
    /// the StringWriter.
    /// </summary>
    private static string SerializeToString(PlanetPaymentRequest request)
    {
        var serializer = new XmlSerializer(request.GetType());

        var ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
        var settings = new XmlWriterSettings() { Indent = true };

        // A plain StringWriter reports UTF-16, which XmlWriter copies into the XML declaration.
        // This subclass makes the declaration say utf-8, although the result is still a .NET
        // string.
        using (StringWriter textWriter = new Utf8StringWriter())
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
            {
                serializer.Serialize(xmlWriter, request, ns);
            }
            return textWriter.ToString();
        }
    }

    /// <summary>
    /// Sets the token details to the request
    /// </summary>      
    private static PlanetPaymentRequest SetTokenDetails(PlanetPaymentRequest request, PurchaseRequest purchaseRequest)
    {
        // Each field below is set only when the token data holds a known value; otherwise any
        // value the caller set in the initializer is kept.
        if (!string.IsNullOrEmpty(purchaseRequest.TokenData.Value))
        {
            request.Token = purchaseRequest.TokenData.Value;
        }

        if (purchaseRequest.TokenData.Initiator != Initiator.Unknown)
        {
            // Merchant gives "M"; any other known initiator, such as Cardholder, gives "C".
            request.TransInitiator = purchaseRequest.TokenData.Initiator == Initiator.Merchant ? "M" : "C";
        }
        if (purchaseRequest.TokenData.InitiatorReason != InitiatorReason.Unknown)
        {
            request.COFIndicator = GetCOFIndicator(purchaseRequest.TokenData.InitiatorReason);
        }
        if (!string.IsNullOrEmpty(purchaseRequest.TokenData.Id))
        {
            request.SCATransRef = purchaseRequest.TokenData.Id;
        }
        // MITType needs both an industry-practice token type and a token Id. For example,
        // DelayedCharges with an Id yields "L", while the same type without an Id leaves MITType
        // unset.
        if (IsIndustryPractice(purchaseRequest.TokenData.TokenType) && !string.IsNullOrEmpty(purchaseRequest.TokenData.Id))
        {
            request.MITType = GetMITType(purchaseRequest.TokenData.TokenType);
        }

        // POSEnvironment "M" is sent for every Apple Pay tender, but for Google Pay only when the
        // token type is DelayedCharges.
        if (purchaseRequest.TenderType == TenderType.GooglePay && purchaseRequest.TokenData.TokenType == TokenType.DelayedCharges)
        {
            request.POSEnvironment = "M";
        }

        if (purchaseRequest.TenderType == TenderType.ApplePay)
        {
            request.POSEnvironment = "M";
        }


        return request;
    }

    /// <summary>
    /// Determines if the Token is used in an industry practice
    /// MIT practices share the Token and we need to send TokenId accordingly
    /// </summary>
    private static bool IsIndustryPractice(TokenType tokenType)
    {
        // True for exactly the five token types that GetMITType has codes for, so each token type
        // that passes this check gets a non-empty MIT code.
        switch (tokenType)
        {
            case TokenType.DelayedCharges:
            case TokenType.ReAuthorization:
            case TokenType.Resubmission:
            case TokenType.Incremental:
            case TokenType.NoShow:
                return true;
        }

        return false;
    }

    private static string GetCOFIndicator(InitiatorReason initiatorReason)
    {
        // IndustryPractice and any unlisted reason both map to "P". Unknown never arrives from
        // SetTokenDetails because it is filtered out there.
        switch (initiatorReason)
        {
            case InitiatorReason.Unscheduled: return "C";
            case InitiatorReason.Recurring: return "R";
            case InitiatorReason.Installments: return "I";
            case InitiatorReason.IndustryPractice: return "P";
            default: return "P";

        }
    }
    private static string GetMITType(TokenType tokenType)
    {
        // The empty default is not reached from SetTokenDetails, since IsIndustryPractice admits
        // only the five listed types.
        switch (tokenType)
        {
            case TokenType.NoShow: return "N";
            case TokenType.DelayedCharges: return "L";
            case TokenType.Resubmission: return "S";
            case TokenType.ReAuthorization: return "R";
            case TokenType.Incremental: return "T";
            default: return "";

        }
    }

    private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }

        #endregion

    }
}
