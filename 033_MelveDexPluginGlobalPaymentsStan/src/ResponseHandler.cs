/*
 * Turns terminal replies into domain objects. CreateResponse splits a reply on the field separator
 * and reads each field as a three-character tag followed by its value. It writes the recognised
 * fields into the TransactionResponse the caller passes in and returns that same object;
 * unrecognised tags are ignored. CreateReportResponse splits a report reply into plain fields and
 * nested transaction records for ReportHandler. IsValidResponse decides when a read loop may stop,
 * and the private Get methods map terminal codes from Commands.cs onto domain enums and names.
 */
using MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// Retrieve the tag/value pairs received in the provided string
    /// </summary>
    internal class ResponseHandler
    {
        /// <summary>
        /// Matching fields write straight into lsResponse.Ids, AmountBreakdown and CardDetails. A
        /// null there raises an exception that the per-field catch logs as short data and skips. A
        /// later field with the same tag overwrites an earlier one.
        /// </summary>
        public static TransactionResponse CreateResponse(string gpResponse, TransactionResponse lsResponse, PluginLogger pluginLogger, ISettingsService ss)
        {
            // Drops any NUL characters the terminal sends in the reply.
            gpResponse = gpResponse.Replace("\0", "");

            // StringSplitOptions.None keeps empty entries, such as the one after a trailing
            // separator; the loop skips them.
            var resultDataList = gpResponse.Split(new string[] { Separators.FieldSeparator }, StringSplitOptions.None);
            bool isSettlement = false;

            foreach (var item in resultDataList)
            {
                try
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // A field shorter than three characters makes Substring throw; the catch
                        // below logs it and moves on to the next field.
                        var tag = item.Substring(0, 3);
                        var value = item.Substring(3);

                        if(tag.Length.Equals(2))
                        {
                            pluginLogger.Log(LoggingLevel.DEBUG, "Transaction type: " + tag);
                        }

                        // A field that is only a tag is handled by its first two characters. One
                        // starting with "99" marks the reply for receipt building. Any other is
                        // read as a status code, so "120" gives Cancelled and an unlisted pair
                        // gives TerminalOffline.
                        if (string.IsNullOrEmpty(value))
                        {
                            if(tag.Substring(0,2) == "99")
                            {
                                isSettlement = true;
                            }
                            else
                            {
                                //Command ID is sent without value, that means process is failed
                                lsResponse.AuthorizationStatus = GetAuthStatus(tag.Substring(0,2));
                            }
                        }
                        else if (tag.Equals(Tag.TransactionStatus))
                        {
                            lsResponse.AuthorizationStatus = GetAuthStatus(value);
                        }
                        else if (tag.Equals(Tag.TransactionType))
                        {
                            lsResponse.TransactionType = GetTransactionType(value);
                        }
                        else if (tag.Equals(Tag.DCCCurrencyAlphaCode))
                        {
                            // Receipts built later in this method use the currency set here.
                            lsResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(value);
                        }
                        else if (tag.Equals(Tag.TotalAmount))
                        {
                            // A value that does not parse leaves 0. Cents are divided by 100, so
                            // "1250" becomes 12.50; the same applies to tip, cashback and
                            // surcharge.
                            decimal.TryParse(value, out var amountNumber);
                            lsResponse.AmountBreakdown.TotalAmount = amountNumber / 100;
                        }
                        else if (tag.Equals(Tag.TipAmount))
                        {
                            decimal.TryParse(value, out var amountNumber);
                            lsResponse.AmountBreakdown.TipAmount = amountNumber / 100;
                        }
                        else if (tag.Equals(Tag.CashbackAmount))
                        {
                            decimal.TryParse(value, out var amountNumber);
                            lsResponse.AmountBreakdown.CashbackAmount = amountNumber / 100;
                        }
                        else if (tag.Equals(Tag.SurchargeAmount))
                        {
                            decimal.TryParse(value, out var amountNumber);
                            lsResponse.AmountBreakdown.SurchargeAmount = amountNumber / 100;
                        }
                        else if (tag.Equals(Tag.ResponseText))
                        {
                            //EFT message to be displayed on the ECR screen
                            lsResponse.EftMessage = value;
                        }
                        else if (tag.Equals(Tag.AccountNumber))
                        {
                            // Stored exactly as the terminal sends it.
                            lsResponse.CardDetails.CardNumber = value;
                        }
                        else if (tag.Equals(Tag.CardType))
                        {
                            // One card type code sets both fields; for example "03" gives the
                            // issuer "Amex" but the tender type Unknown.
                            lsResponse.TenderType = GetTenderType(value);
                            lsResponse.CardDetails.CardIssuer = GetCardIssuer(value);
                        }
                        else if (tag.Equals(Tag.AuthId))
                        {
                            // RequestHandler sends an EFTTransactionId taken from OriginalIds
                            // under the AuthCode tag in void and completion requests.
                            lsResponse.Ids.EFTTransactionId = value;
                        }
                    }
                }
                catch 
                {
                    pluginLogger.Log(LoggingLevel.WARNING, "Data from terminal was to short, data: " + item);
                }
            }

            // Both receipts are built from the full field list, including the fields the loop
            // above did not recognise.
            if (isSettlement)
            {
                lsResponse.MerchantReceipt = CreateReceipt(resultDataList, ReceiptType.Merchant, lsResponse.AmountBreakdown.CurrencyCode, ss);
                lsResponse.CustomerReceipt = CreateReceipt(resultDataList, ReceiptType.Customer, lsResponse.AmountBreakdown.CurrencyCode, ss);
            }

            return lsResponse;
        }

        private static Receipt CreateReceipt(string[] dataList, ReceiptType receiptType, CurrencyCode currency, ISettingsService ss)
        {
            // A new handler is made for each receipt, with whatever currency lsResponse holds at
            // this point.
            ReceiptHandler handler = new ReceiptHandler(ss, currency, null);
            return handler.ProcessReceipt(dataList, receiptType);
        }

        public static ReportResponse CreateReportResponse(string gpResponse, PluginLogger pluginLogger, ISettingsService ss)
        {
            ReportHandler handler = new ReportHandler(ss, null);

            var response = new ReportResponse();

            // Only a reply beginning with "00" is parsed; any other reply returns the new
            // ReportResponse untouched, and a reply shorter than two characters throws.
            if(gpResponse.Substring(0, 2) == "00")
            {
                var resultDataList = gpResponse.Split(new string[] { Separators.FieldSeparator }, StringSplitOptions.None);

                var list = new List<string>();
                var extraList = new List<string[]>();
                foreach (var item in resultDataList)
                {

                    // Each transaction record field is split on RecordSeparator into its own
                    // array, and the "900" prefix stays on the first element.
                    if(item.StartsWith(Tag.TransactionRecord))
                    {
                        //nestedTag 900
                        var nestedList = item.Split(new string[] { Separators.RecordSeparator }, StringSplitOptions.None);
                        extraList.Add(nestedList);
                    }
                    else
                    {
                        list.Add(item);
                    }
                }

                response.Receipt = handler.ProcessReportReceipt(list, extraList, ReceiptType.ZReport);

                return response;
            }

            return response;
        }

        /// <summary>
        /// Codes outside the table, and an empty value, give an empty issuer name.
        /// </summary>
        private static string GetCardIssuer(string value)
        {
            switch (value)
            {
                case TransactionCardType.Debit:
                    return "Debit";
                case TransactionCardType.MasterCard:
                    return "MasterCard";
                case TransactionCardType.Cash:
                    return "Cash";
                case TransactionCardType.Visa:
                    return "Visa";
                case TransactionCardType.OtherCreditCard:
                    return "Other credit card";
                case TransactionCardType.Amex:
                    return "Amex";
                case TransactionCardType.DinersClub:
                    return "Diners Club";
                case TransactionCardType.DiscoverCard:
                    return "Discover Card";
                case TransactionCardType.EBTCashBenefit:
                    return "EBT Cash Benefit";
                case TransactionCardType.EBTFoodStamp:
                    return "EBT Food Stamp";
                case TransactionCardType.GiftCard:
                    return "Gift Card";
                case TransactionCardType.JCB:
                    return "JCB";
                case TransactionCardType.UnionPayCard:
                    return "Union Pay Card";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only debit, the three listed credit codes, cash and gift card are classed; the Amex,
        /// Diners Club, Discover, JCB, UnionPay and EBT codes fall to Unknown.
        /// </summary>
        private static TenderType GetTenderType(string value)
        {
            switch (value)
            {
                case TransactionCardType.Debit:
                    return TenderType.Debit;
                case TransactionCardType.MasterCard:
                    return TenderType.Credit;
                case TransactionCardType.Cash:
                    return TenderType.Cash;
                case TransactionCardType.Visa:
                    return TenderType.Credit;
                case TransactionCardType.OtherCreditCard:
                    return TenderType.Credit;
                case TransactionCardType.GiftCard:
                    return TenderType.GiftCard;
                default:
                    return TenderType.Unknown;
            }
        }

        /// <summary>
        /// Completion maps to FinalizePreAuth; Force, settlement, reprint and any unlisted code
        /// give Unknown.
        /// </summary>
        private static MelveDex.Domain.EFT.TransactionType GetTransactionType(string value)
        {
            switch (value)
            {
                case TransactionType.Purchase:
                    return MelveDex.Domain.EFT.TransactionType.Purchase;

                case TransactionType.PreAuth:
                    return MelveDex.Domain.EFT.TransactionType.PreAuth;

                case TransactionType.Refund:
                    return MelveDex.Domain.EFT.TransactionType.Refund;

                case TransactionType.Void:
                    return MelveDex.Domain.EFT.TransactionType.Void;

                case TransactionType.Completion:
                    return MelveDex.Domain.EFT.TransactionType.FinalizePreAuth;

                default:
                    return MelveDex.Domain.EFT.TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Partial approval counts as Approved; the amount actually approved is known only from the
        /// reply's amount fields.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string value)
        {
            switch (value)
            {
                case TransactionStatus.Approved:
                    return AuthorizationStatus.Approved;

                case TransactionStatus.PartialApproved:
                    return AuthorizationStatus.Approved;

                case TransactionStatus.DeclinedByAcquirer:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.CancelledByUser:
                    return AuthorizationStatus.Cancelled;

                case TransactionStatus.TimedOutOnUserInput:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.TransactionNotCompleted:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.DeclinedByMerchant:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.RecordNotFound:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.TransactionAlreadyVoided:
                    return AuthorizationStatus.Declined;

                case TransactionStatus.InvalidECRParameter:
                    return AuthorizationStatus.Declined;

                default:
                    return AuthorizationStatus.TerminalOffline;
            }
        }

        /// <summary>
        /// Check whether or not it is the right response to the current request
        /// </summary>
        /// <param name="gpResponse"></param>
        /// <returns></returns>
        public static bool IsValidResponse(string gpResponse)
        {
            // An empty read, or any read containing the XON character, is never accepted, whatever
            // else it holds.
            if (string.IsNullOrEmpty(gpResponse) || gpResponse.Contains(Separators.XON))
                return false;

            return IsFinalResponse(gpResponse);
        }

        /// <summary>
        /// The third character flags an interim reply: "001..." is not final, while "000..." or any
        /// other third character is. A reply shorter than three characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static bool IsFinalResponse(string gpResponse)
        {
            // Only response if everything is OK is a 'final' response 
            if (gpResponse.Substring(2, 1) == "1")
                return false;

            return true;
        }
    }
}
