/*
 * Translates results raised by the BAXI control into the host's response objects: transaction and
 * last-financial results, gift card results, receipt and report print text, and TLD card-read
 * data. The public methods fill a response passed by ref in place. The private Parse helpers turn
 * raw codes into domain enums, timestamps into UTC strings and minor-unit amounts into decimals.
 * When a receipt is already on the response, ProcessTransactionResponse mirrors it onto the
 * missing one. The UseID setting picks the numeric issuer id or the issuer name, and
 * PrinterOnTerminal controls trimming of form-feed lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveDex.Domain.EFT;
using MelveDex.Domain;
using MelveDex.Core;
using BBS.BAXI;
using MelveDex.Domain.ExternalAccessoryManagement;
using static BBS.BAXI.PrintTextEventArgs;

namespace MelveDex.Plugin.Nets.Baxi
{
    internal static class ResponseHandler
    {
        // Handling baxi results which return in the DotNet event handler as JSON strings
        #region Results
        public static void ProcessTransactionResponse(LocalModeEventArgs args, ref TransactionResponse response, ISettingsService settingsService)
        {
            // Read setting
            bool showCardScheme = settingsService.GetValueBool(SettingType.UseID);

            // Set id's
            response.Ids.EFTTransactionId = args.StanAuth;
            // TimestampFormat turns the terminal timestamp into a UTC string, or uses the current
            // time when the terminal sends none.
            response.Ids.TransactionDateTime = TimestampFormat(args.Timestamp);
            response.Ids.AdditionalId = args.OptionalData;

            //Return values
            response.AuthorizationStatus = GetAuthorizationStatus(args.Result, args.RejectionReason, args.ResponseCode);

            // Set result code and message
            (string eftMessage, bool isError) = RejectionReasons.GetResultDetails(args.RejectionSource, args.RejectionReason, args.ResponseCode, false);
            // Local-mode results always pass isRefund as false to GetResultDetails, unlike the
            // last-financial-result overload, which derives it from the response's
            // TransactionType.
            response.ResultCode = isError ? ResultCode.Error : ResultCode.Success;
            response.EftMessage = eftMessage;

            response.VerificationMethod = GetVerificationMethod(args.VerificationMethod, args.ResponseCode);
            response.TenderType = TenderType.Credit;

            response.CardDetails.CardNumber = args.TruncatedPan;
            // With UseID on, the numeric issuer id is reported, e.g. 3 becomes "3"; otherwise the
            // terminal's issuer name is used.
            response.CardDetails.CardIssuer = showCardScheme ? args.IssuerId.ToString() : args.CardIssuerName;
            response.CardDetails.PAR = args.PAR;

            response.AmountBreakdown = GetAmountBreakdown(args);

            // Entered only when at least one receipt is already on the response; with neither set,
            // both stay null and no Mandatory flags are computed.
            if (response.CustomerReceipt != null || response.MerchantReceipt != null)
            {

                // If only customer or merchant receipt (but not both) is not null, then set the null receipt to equal the non-null receipt. If not, it will be NullReceipt to merchant ReceiptRenderer 
                if (response.CustomerReceipt == null)
                {
                    response.CustomerReceipt = response.MerchantReceipt;
                }
                else if (response.MerchantReceipt == null)
                {
                    response.MerchantReceipt = response.CustomerReceipt;
                }

                // Computed after every other field above, so the checks receive the final
                // authorization and verification values. When one receipt was mirrored, both
                // properties point at the same object, and the merchant flag overwrites the
                // customer flag.
                response.CustomerReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(response);
                response.MerchantReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response);

            }
            // Provide a message for signature verification when no other message is set
            if (string.IsNullOrEmpty(response.EftMessage) && response.VerificationMethod == EFTVerificationMethod.Signature)
            {
                response.EftMessage = "Please verify signature";
            }
        }

        /// <summary>
        /// Fills a gift card result from a local-mode event; unlike the transaction overload it
        /// sets no timestamp, card details or receipts.
        /// </summary>
        public static void ProcessTransactionResponse(LocalModeEventArgs args, ref GiftCardResponse response, ISettingsService settingsService)
        {
            // Set result code and message
            (string giftCardMessage, bool isError) = RejectionReasons.GetResultDetails(args.RejectionSource, args.RejectionReason, args.ResponseCode, false);

            bool showCardScheme = settingsService.GetValueBool(SettingType.UseID);

            // Available amount is only set when 'Returning balance after transaction' is enabled in the terminal
            response.AvailableAmount = args.TotalAmount / 100m;
            response.ResultCode = isError ? ResultCode.Error : ResultCode.Success;
            response.GiftCardMessage = giftCardMessage;
            response.GiftCardTransactionId = args.StanAuth;
            response.MaskedCardNumber = args.TruncatedPan;
            // Results 0, 1 and 3 count as Approved, 2 as Declined, anything else Unknown.
            response.ProcessResult = GetGiftCardResultCode(args.Result);
            response.TenderType = TenderType.GiftCard;
        }

        /// <summary>
        /// Fills a transaction from the terminal's last financial result; OptionalData, PAR and
        /// receipts are not touched, so those keep whatever the response already held.
        /// </summary>
        public static void ProcessTransactionResponse(LastFinancialResultEventArgs args, ref TransactionResponse response, ISettingsService settingsService)
        {
            // Read setting
            bool showCardScheme = settingsService.GetValueBool(SettingType.UseID);

            //Set id's
            response.Ids.EFTTransactionId = args.StanAuth;
            response.Ids.TransactionDateTime = TimestampFormat(args.Timestamp);

            //Return values
            response.AuthorizationStatus = GetAuthorizationStatus(args.Result, args.RejectionReason, args.ResponseCode);

            // Set result code and message
            bool isRefund = response.TransactionType == TransactionType.Refund;
            (string eftMessage, bool isError) = RejectionReasons.GetResultDetails(args.RejectionSource, args.RejectionReason, args.ResponseCode, isRefund);
            response.ResultCode = isError ? ResultCode.Error : ResultCode.Success;
            response.EftMessage = eftMessage;

            response.VerificationMethod = GetVerificationMethod(args.VerificationMethod, args.ResponseCode);
            response.TenderType = TenderType.Credit;

            response.CardDetails.CardNumber = args.TruncatedPan;
            response.CardDetails.CardIssuer = showCardScheme ? args.IssuerId.ToString() : args.CardIssuerName;

            response.AmountBreakdown = GetAmountBreakdown(args);
        }

        // Processing ABT results
        static List<ReceiptLine> GetReceiptLines(PrintTextEventArgs args, ISettingsService settingsService)
        {
            // Splitting on '\n' keeps empty pieces, e.g. "A\nB\n" gives three lines with an empty
            // last one; String.Split never returns an empty array, so the last-line lookup below
            // always finds an element.
            List<ReceiptLine> eftReceipt = new List<ReceiptLine>();

            // splitting receipt into lines and adding it to EFTReceipt
            foreach (string line in args.PrintText.Split('\n'))
            {
                eftReceipt.Add(new ReceiptLine { Line = line });
            }

            // in settings if signature is to be printed on terminal, new page characters are to be removed
            bool printOnTerminal = settingsService.GetValueBool(SettingType.PrinterOnTerminal);
            if (printOnTerminal)
            {
                // Only the last element is inspected: when its ToString text contains a form feed,
                // that element is removed, and earlier lines are never checked.
                string lastLine = eftReceipt[eftReceipt.Count() - 1].ToString();

                if (lastLine != null && lastLine.Length > 0 && lastLine.Contains("\f"))
                {
                    eftReceipt.RemoveAt(eftReceipt.Count() - 1);
                }
            }
            return eftReceipt;
        }

        public static void ProcessReceipt(PrintTextEventArgs args, ref GiftCardResponse response, ISettingsService settingsService)
        {
            List<ReceiptLine> eftReceipt = GetReceiptLines(args, settingsService);
            // Gift card print text is always stored as the customer receipt, replacing any earlier
            // one.
            response.CustomerReceipt = new Receipt { Lines = eftReceipt, ReceiptType = ReceiptType.Customer };
        }

        public static void ProcessReceipt(PrintTextEventArgs args, ref TransactionResponse response, ISettingsService settingsService)
        {
            List<ReceiptLine> eftReceipt = GetReceiptLines(args, settingsService);
            // Requires CustomerReceipt and its Lines to be non-null already; a customer receipt
            // that has lines is kept, and only an empty one is replaced.
            if (response.CustomerReceipt.Lines.Count <= 0)
            {
                response.CustomerReceipt = new Receipt { Lines = eftReceipt, ReceiptType = ReceiptType.Customer };
            }
            // The merchant receipt is always replaced, and when the customer receipt was replaced
            // too, both share the same line list.
            response.MerchantReceipt = new Receipt { Lines = eftReceipt, ReceiptType = ReceiptType.Merchant };
        }

        // Processing report results
        public static void ProcessReport(PrintTextEventArgs args, ref ReportResponse response, ISettingsService settingsService)
        {
            // Getting receipt from EventArgs
            List<ReceiptLine> eftReceipt = new List<ReceiptLine>();

            // splitting receipt into lines and adding it to EFTReceipt
            foreach (string line in args.PrintText.Split('\n'))
            {
                eftReceipt.Add(new ReceiptLine { Line = line });
            }

            // in settings if signature is to be printed on terminal, new page characters are to be removed
            bool printOnTerminal = settingsService.GetValueBool(SettingType.PrinterOnTerminal);
            if (printOnTerminal && eftReceipt.Count > 0)
            {
                string lastLine = eftReceipt[eftReceipt.Count() - 1].ToString();

                if (lastLine != null && lastLine.Length > 0 && lastLine.Contains("\f"))
                {
                    eftReceipt.RemoveAt(eftReceipt.Count() - 1);
                }
            }
            // Report receipts are given no ReceiptType.
            response.Receipt = new Receipt { Lines = eftReceipt };
        }

        // Processing card read response
        public static CardDetails ProcessReadCardResponse(byte[] tldData, int cardIssuerId)
        {
            CardDetails readCardResponse = new CardDetails();
            // A null data array or a missing tag leaves the card number as an empty string.
            readCardResponse.CardNumber = GetTLDValueString(tldData, "3001");

            // A negative issuer id leaves CardIssuerId unset, e.g. the -1 that GetTLDValueInt
            // returns for a missing or non-numeric tag.
            if (cardIssuerId >= 0)
            {
                readCardResponse.CardIssuerId = cardIssuerId.ToString();
            }

            return readCardResponse;
        }

        public static bool IsLoyaltyCardRead(byte[] tldBytes)
        {
            string cardIssuer = GetTLDValueString(tldBytes, "3002");

            // An empty or non-numeric value fails to parse, so the read is not treated as a
            // loyalty card even though 0 is a loyalty issuer.
            if (Int32.TryParse(cardIssuer, out int cardIssuerId))
                return IsLoyaltyCardIssuer(cardIssuerId);

            return false;
        }

        public static bool IsLoyaltyCardIssuer(int cardIssuerId)
        {
            return cardIssuerId == 0 || cardIssuerId == 81;
        }

        public static string GetTLDValueString(byte[] tldBytes, string tag)
        {
            // The tag is handed to the control as its ASCII bytes, e.g. "3001" becomes four bytes.
            byte[] tagByteArray = System.Text.Encoding.ASCII.GetBytes(tag);
            return GetTLDValueString(tldBytes, tagByteArray);

        }

        public static int GetTLDValueInt(byte[] tldBytes, string tag)
        {
            string value = GetTLDValueString(tldBytes, tag);

            if (Int32.TryParse(value, out int intValue))
            {
                return intValue;
            }
            else
            {
                // -1 stands for a missing or non-numeric value, so a tag whose value really is -1
                // can't be told apart from one that is absent.
                return -1;
            }

        }

        public static CardInsertStatus GetTLDCardInsertStatus(byte[] tldBytes)
        {
            string value = GetTLDValueString(tldBytes, "1013");

            if (Int32.TryParse(value, out int status))
            {
                // The parsed number is cast without checking it against CardInsertStatus, so an
                // unlisted number yields an unnamed enum value; only a missing or non-numeric tag
                // gives Unknown.
                return (CardInsertStatus)status;
            }
            else
            {
                return CardInsertStatus.Unknown;
            }
        }

        public static TransactionResponse GetLoyaltyCardResponse(CardDetails cardDetails, AuthorizationStatus authStatus, PurchaseRequest request)
        {
            // Returns a fresh response built from the request, marked Loyalty with no verification
            // method.
            TransactionResponse response = new TransactionResponse(request);
            response.TenderType = TenderType.Loyalty;
            response.AuthorizationStatus = authStatus;
            response.CardDetails = cardDetails;
            response.VerificationMethod = EFTVerificationMethod.None;

            return response;
        }

        #endregion Results

        #region Parse
        private static string GetTLDValueString(byte[] tldBytes, byte[] tag)
        {
            // Null data yields an empty string, as does a tag for which the control returns no
            // value; a new BaxiCtrl is created for every lookup.
            if (tldBytes != null)
            {
                BaxiCtrl baxiCtrl = new BaxiCtrl(); //read TLD
                baxiCtrl.GetTLDTag(tag, tldBytes, out byte[] value);
                if (value != null)
                {
                    return System.Text.Encoding.ASCII.GetString(value);
                }
            }
            return string.Empty;
        }

        private static string TimestampFormat(string timestamp)
        {
            // With no timestamp, the current time is used, so such results carry the time of
            // processing rather than that of the transaction.
            if (string.IsNullOrEmpty(timestamp))
            {
                DateTime datetime = DateTime.Now;
                datetime = datetime.ToUniversalTime();
                return datetime.ToString();
            }

            string format = "yyyyMMddHHmmss";
            // The text must be exactly fourteen digits, year first down to seconds, or ParseExact
            // throws FormatException. The parsed value has an unspecified kind, so ToUniversalTime
            // treats it as local time, and ToString formats it in the current culture.
            DateTime resultDateTime = DateTime.ParseExact(timestamp, format, null);
            resultDateTime = resultDateTime.ToUniversalTime();
            return resultDateTime.ToString();
        }

        private static AmountBreakdown GetAmountBreakdown(LocalModeEventArgs args)
        {
            // Terminal amounts arrive in minor units; dividing by 100m gives decimals, e.g. 12550
            // becomes 125.50 and a tip of 0 stays 0.
            return new AmountBreakdown
            {
                TotalAmount = args.TotalAmount / 100m,
                TipAmount = args.TipAmount / 100m,
                SurchargeAmount = args.SurchargeAmount / 100m
            };
        }

        private static AmountBreakdown GetAmountBreakdown(LastFinancialResultEventArgs args)
        {
            return new AmountBreakdown
            {
                TotalAmount = args.TotalAmount / 100m,
                TipAmount = args.TipAmount / 100m,
                SurchargeAmount = args.SurchargeAmount / 100m
            };
        }

        private static GiftCardResultCode GetGiftCardResultCode(int result)
        {
            return result switch
            {
                0 => GiftCardResultCode.Approved,
                1 => GiftCardResultCode.Approved, //NYInitialized
                3 => GiftCardResultCode.Approved, //NYSent
                2 => GiftCardResultCode.Declined, //Declined
                _ => GiftCardResultCode.Unknown, //Cancelled or other
            };
        }

        private static AuthorizationStatus GetAuthorizationStatus(int result, string rejectionReason, string responseCode)
        {
            // These response codes override the result code, e.g. result 0 with response code "91"
            // gives TerminalOffline, not Approved.
            if (responseCode == "Z3" || responseCode == "91")
            {
                return AuthorizationStatus.TerminalOffline;
            }

            // Result 2 is split by rejection reason: a reason starting with "2" gives Cancelled,
            // and any other reason, including null, gives Declined.
            return result switch
            {
                0 => AuthorizationStatus.Approved,
                1 => AuthorizationStatus.Approved, //NIYInitialized
                3 => AuthorizationStatus.Approved, //NIYSent
                2 => rejectionReason != null && rejectionReason.StartsWith("2") ? AuthorizationStatus.Cancelled : AuthorizationStatus.Declined,
                _ => AuthorizationStatus.None,//Aborted etc
            };
        }

        private static EFTVerificationMethod GetVerificationMethod(int verificationCode, string responseCode)
        {
            // Code 0 depends on the response code: "Y3", "Z1" or "Z3" give OfflinePIN and any
            // other gives OnlinePIN; 3 and unlisted codes give Unknown.
            return verificationCode switch
            {
                0 => responseCode == "Y3" || responseCode == "Z1" || responseCode == "Z3" ? EFTVerificationMethod.OfflinePIN : EFTVerificationMethod.OnlinePIN,
                1 => EFTVerificationMethod.Signature,
                2 => EFTVerificationMethod.None,
                4 => EFTVerificationMethod.CTL,
                _ => EFTVerificationMethod.Unknown
            };
        }
        #endregion Parse
    }
}
