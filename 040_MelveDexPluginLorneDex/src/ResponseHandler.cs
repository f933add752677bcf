/*
 * Turns the semicolon-delimited text a LorneDex terminal returns into domain objects:
 * ProcessTransactionResponse yields a TransactionResponse and ProcessReportResponse yields a
 * report Receipt. Both split the reply on ';' and read fields by fixed position, so any change in
 * field order breaks the mapping. A transaction reply whose field 0 is "0" goes through Success,
 * which fills the response and then builds a customer and a merchant receipt. Each receipt builder
 * splits the same raw text again, plus the separate Receipt string when one is present. The
 * parsing members are static and keep no state between calls, and a reply with too few fields
 * throws IndexOutOfRangeException rather than returning an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    /// <summary>
    /// Groups the parsers for transaction and report replies; the static entry points are called
    /// without an instance.
    /// </summary>
    class ResponseHandler
    {
        readonly ISettingsService settingsService;

        /// <summary>
        /// Reads the POSId setting as an integer and returns its decimal text, so a setting of 12
        /// gives "12".
        /// </summary>
        string posNumber => this.settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.POSId).ToString();

        /// <summary>
        /// Only a reply whose first field is exactly "0" counts as success. An empty reply returns
        /// an error result. Any other value goes to the terminal-error path, which still reads field 1.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(RawResponse response, BaseRequest request, int width)
        {
            // Split keeps empty fields, so ";;" gives three empty strings and field positions stay
            // fixed even when the terminal leaves a value blank.
            string[] parsedResponse = response.TransactionResponse.Split(';');
            // Split on an empty string returns one empty element, so this test catches only a
            // wholly empty reply; a reply of ";" passes it and reaches the field 0 check with an
            // empty first field.
            if (parsedResponse.Length == 1 && parsedResponse[0].Length == 0)
            {
                return DefultError(request, "Invalid data from LorneDex, response is empty");
            }
            // A non-success reply with one field, such as "5", makes ErrorFromTerminal read field
            // 1 and throw.
            if (parsedResponse[0] != "0")
            {
                return ErrorFromTerminal(request, parsedResponse);
            }
            return Success(request, parsedResponse, response, width);
        }

        /// <summary>
        /// Maps fixed positions of a success reply onto the response. The highest index read here
        /// is 28, and the receipt builders also read fields 2, 8, 9, 13, 19, 20, 22, 23 and 25, so
        /// the reply needs at least 29 fields.
        /// </summary>
        static TransactionResponse Success(BaseRequest request, string[] terminalResponse, RawResponse rawResponse, int width)
        {
            var response = new TransactionResponse(request);
            // On the path from ProcessTransactionResponse, field 0 is already known to be "0", so
            // this yields Approved there.
            response.AuthorizationStatus = GetAuthStatus(terminalResponse[0]);
            response.EftMessage = terminalResponse[1];
            response.Ids.TransactionDateTime = terminalResponse[4];
            response.TransactionType = GetTransactionType(terminalResponse[5]);
            var amount = AmountService.ParseStringToDecimal(terminalResponse[6]);
            // Field 6 is in hundredths and its sign is dropped: a value parsed as -1250 gives
            // -12.5 after the division and 12.5 after Math.Abs.
            response.AmountBreakdown.TotalAmount = Math.Abs(amount / 100);
            // Field 7 is passed to CurrencyCodeService for the currency code lookup.
            response.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(terminalResponse[7]);
            response.CardDetails.CardNumber = terminalResponse[11];
            response.CardDetails.CardIssuer = terminalResponse[12];
            response.CardDetails.CardIssuerId = terminalResponse[15];
            response.Ids.EFTTransactionId = terminalResponse[24];
            // Runs after TransactionType is set above, because the stored id embeds that type's
            // enum value.
            response.Ids.AdditionalId = GetAdditionalId(terminalResponse[3], response.TransactionType);
            response.VerificationMethod = GetVerificationType(terminalResponse[28]);
            // Both receipts split rawResponse again instead of reusing terminalResponse, so they
            // read the same field positions as this method.
            response.CustomerReceipt = GetCustomerReceipt(rawResponse, width);
            response.MerchantReceipt = GetMerchantReceipt(rawResponse, width);
            return response;
        }

        /// <summary>
        /// Expects status, message, four query fields (the last also being the group count), groups
        /// of five breakdown fields, then two top-up fields. Example: a count of 2 puts breakdown
        /// in fields 6 to 15 and top-ups in fields 16 and 17, 18 fields in all.
        /// </summary>
        public static Receipt ProcessReportResponse(RawResponse response, int width)
        {
            string[] parsedResponse = response.TransactionResponse.Split(';');
            var reportResponse = new Receipt();
            // Unlike the transaction path, the status is parsed as an integer, so "00" counts as
            // success here; an empty or non-numeric field 0 makes Convert.ToInt32 throw
            // FormatException.
            if (Convert.ToInt32(parsedResponse[0]) != 0)
            {
                // On failure the receipt holds a single line, the terminal's message from field 1.
                reportResponse.Lines.Add(new ReceiptLine
                {
                    Line = parsedResponse[1],
                });
                return reportResponse;
            }

            // Field 5 is both the last query value and the number of five-field breakdown groups;
            // the breakdown section must hold at least count * 5 fields or the inner loop throws.
            int count = Convert.ToInt32(parsedResponse[5]);
            List<string> query = GetSection(parsedResponse, "Query");
            List<string> breakdown = GetSection(parsedResponse, "Breakdown");
            List<string> topUps = GetSection(parsedResponse, "Topups");

            // The terminal message heads a successful report as well.
            reportResponse.Lines.Add(new ReceiptLine
            {
                Line = parsedResponse[1],
            });

            // Pairs the label Report.Query[i] with reply field i + 2, so Report.Query needs at
            // least four entries.
            for (int i = 0; i < query.Count; i++)
            {
                reportResponse.Lines.Add(new ReceiptLine
                {
                    Line = ReceiptService.AlignLine(Report.Query[i], query[i], width)
                });
            }

            // A ReceiptLine with no text separates the query block from the breakdown groups.
            reportResponse.Lines.Add(new ReceiptLine());

            for (int i = 0; i < count; i++)
            {
                // Group i starts at breakdown index i * 5, which is reply field 6 + i * 5; j
                // counts 0 to 4 within the group and selects the Report.Breakdown label.
                int start = i * 5;
                int j = 0;
                for (int k = start; k < start + 5; k++)
                {
                    // Positions 2 and 4 of each group are amounts in hundredths, printed after
                    // dividing by 100 with default decimal formatting, so a value parsed as 1250
                    // prints as 12.5, not 12.50.
                    if (j == 2 || j == 4)
                    {
                        decimal amount = AmountService.ParseStringToDecimal(breakdown[k]) / 100;
                        reportResponse.Lines.Add(new ReceiptLine
                        {
                            Line = ReceiptService.AlignLine(Report.Breakdown[j], amount.ToString(), width)
                        });
                    }
                    else
                    {
                        reportResponse.Lines.Add(new ReceiptLine
                        {
                            Line = ReceiptService.AlignLine(Report.Breakdown[j], breakdown[k], width)
                        });
                    }
                    j++;
                }
                // A rule of width dashes closes each group.
                reportResponse.Lines.Add(new ReceiptLine
                {
                    Line = new string('-', width),
                });
            }

            // Top-ups come from the last two reply fields, labelled by Report.TopUps[0] and
            // Report.TopUps[1].
            reportResponse.Lines.Add(new ReceiptLine
            {
                Line = ReceiptService.AlignLine(Report.TopUps[0], topUps[0], width)
            });
            reportResponse.Lines.Add(new ReceiptLine
            {
                Line = ReceiptService.AlignLine(Report.TopUps[1], topUps[1], width)
            });

            return reportResponse;
        }

        /// <summary>
        /// Carries the terminal's own message from field 1 and sets nothing else beyond the error
        /// result code.
        /// </summary>
        private static TransactionResponse ErrorFromTerminal(BaseRequest request, string[] terminalResponse)
        {
            return new TransactionResponse(request)
            {
                ResultCode = ResultCode.Error,
                EftMessage = terminalResponse[1]
            };
        }

        /// <summary>
        /// Used when the reply is rejected before any terminal field is read, so the message is the
        /// fixed text passed in.
        /// </summary>
        private static TransactionResponse DefultError(BaseRequest request, string message)
        {
            return new TransactionResponse(request)
            {
                ResultCode = ResultCode.Error,
                EftMessage = message
            };
        }

        /// <summary>
        /// Only the exact string "0" approves; any other text, including "00" or " 0", is Declined.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string authStatus)
        {
            if (authStatus == "0")
            {
                return AuthorizationStatus.Approved;
            }
            return AuthorizationStatus.Declined;
        }

        /// <summary>
        /// Matching is exact and case-sensitive; both void codes map to Void, and any other text,
        /// including an empty field, is Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(string type)
        {
            switch (type)
            {
                case "VENTA":
                    return TransactionType.Purchase;
                case "DEVOLUCION":
                    return TransactionType.Refund;
                case "ANUL.VENTA":
                case "ANUL.DEVOL":
                    return TransactionType.Void;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Codes 3 and 4 both map to CNP; anything else, including an empty field, is Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationType(string type)
        {
            switch (type)
            {
                case "1":
                    return EFTVerificationMethod.OfflinePIN;
                case "2":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "3":
                case "4":
                    return EFTVerificationMethod.CNP;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Slices the split report reply by fixed position; an unrecognized section name returns an
        /// empty list.
        /// </summary>
        private static List<string> GetSection(string[] parsedResponse, string section)
        {
            List<string> sectionResponse = new List<string>();
            switch (section)
            {
                case "Query":
                    // Fields 2 to 5, four values in all.
                    for (int i = 2; i < 6; ++i)
                    {
                        sectionResponse.Add(parsedResponse[i]);
                    }
                    break;
                case "Breakdown":
                    // Everything between the query fields and the last two; when the reply has
                    // fewer than nine fields the loop does not run and the list stays empty.
                    for (int i = 6; i < parsedResponse.Length - 2; ++i)
                    {
                        sectionResponse.Add(parsedResponse[i]);
                    }
                    break;
                case "Topups":
                    // Taken from the end, so they land correctly however many breakdown groups
                    // come before them.
                    sectionResponse.Add(parsedResponse[parsedResponse.Length - 2]);
                    sectionResponse.Add(parsedResponse[parsedResponse.Length - 1]);
                    break;
            }
            return sectionResponse;
        }

        /// <summary>
        /// Appends a comma and the enum's integer value to field 3, so an id of "000123" with a
        /// type whose value is 1 gives "000123,1"; renumbering TransactionType changes what gets
        /// stored.
        /// </summary>
        private static string GetAdditionalId(string id, TransactionType transactionType)
        {
            //We will save additional id with transaction type because they don't sent transaction type in get statuses need to be saved with result + additional id
            var additional = ((int)transactionType).ToString();
            return id + ','+ additional;
        }

        /// <summary>
        /// Builds the customer slip from the transaction fields. When rawResponse.Receipt is
        /// non-null, a second semicolon list fills the currency block from its fields 2 to 7, so
        /// that list then needs at least eight fields.
        /// </summary>
        static Receipt GetCustomerReceipt(RawResponse rawResponse, int width)
        {
            string[] response = rawResponse.TransactionResponse.Split(';');
            string[] receipt = null;
            if (rawResponse.Receipt != null)
                receipt = rawResponse.Receipt.Split(';');
            var customerReceipt = new Receipt(ReceiptType.Customer);

            // The TPV value is the literal "3" and is not read from the reply.
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TPV", "3", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Ticket", response[2], width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date", response[4], width) });
            // Time comes from the local clock when the slip is built, while Date is field 4 from
            // the terminal.
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Time", DateTime.Now.ToString("HH:mm"), width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string('-', width) });
            // Amount and TOTAL print the same field 6 value divided by 100 with two decimals, so
            // "1250" prints 12.50; no absolute value is taken here, so a negative field keeps its
            // sign on the slip.
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Amount",(AmountService.ParseStringToDecimal(response[6])/100).ToString("F2"), width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string('-', width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TOTAL", $"{(AmountService.ParseStringToDecimal(response[6]) / 100).ToString("F2")}", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Transaction Type: " + response[5], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Card Number: " + response[11], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Cardholder Name: " + response[13], "", width) });
            // Exact match here, so the AID, LBL and ARC lines appear only when field 12 is exactly
            // "MASTERCARD", while the declaration choice further down uses Contains.
            if (response[12] == "MASTERCARD")
            {
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AID: " + response[8], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("LBL: " + response[9], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("ARC: " + response[23], "", width) });
            }
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Bank: " + response[22], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Merchant number: " + response[19], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Terminal: " + response[20], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Num.OP: " + response[22], "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Cod.Aut: " + response[25], "", width) });

            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            // The currency heading and its block print only when a second receipt string was
            // supplied.
            if (rawResponse.Receipt != null)
            {
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "TRANSACTION CURRENCY", "", width) });
                // Field 3 of the receipt list is printed in medium, bold text.
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[3], "", width), TextSize = TextSize.MEDIUM, TextWeight=TextWeight.BOLD });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[2], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Exchange Rate", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[4], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Mark Up: " + receipt[5], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Commission " + receipt[6], "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Whole sale Exchange rate supplied by ", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[7], "", width) });
            }
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Disclosure/Declaration", "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            // Substring match, so any issuer text containing MASTERCARD gets the first
            // declaration; other issuers get the currency-choice text, which ends with field 7.
            if (response[12].Contains("MASTERCARD"))
            {
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("I have chosen not to use the MasterCard", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("currency conversion process and agree", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("that I will have no recourse against", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MasterCard concerning the currency", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("conversion or it's disclosure", "", width) });
            }
            else
            {
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("I accept that I have been offered a", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("choice of currencies for payment. I", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("accept the final selected transaction", "", width) });
                customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "currency is " + response[7], "", width) });
            }
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            // The footer marks this slip as the client copy, which separates it from the merchant
            // slip.
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Client Receipt", "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "VAT Included", "", width) });
            customerReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Thank you for your visit", "", width) });
            return customerReceipt;
        }

        /// <summary>
        /// Builds the merchant slip with the same header, card and currency lines as the customer
        /// slip. It differs in the issuer test for the AID lines, in where the currency heading
        /// sits and in the closing authorization block.
        /// </summary>
        static Receipt GetMerchantReceipt(RawResponse rawResponse, int width)
        {
            string[] response = rawResponse.TransactionResponse.Split(';');
            string[] receipt = null;
            if (rawResponse.Receipt != null)
                receipt = rawResponse.Receipt.Split(';');
            Receipt merchantReceipt = new Receipt(ReceiptType.Merchant);

            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TPV", "3", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Ticket", response[2], width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date", response[4], width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Time", DateTime.Now.ToString("HH:mm"), width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string('-', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Amount", (AmountService.ParseStringToDecimal(response[6]) / 100).ToString("F2"), width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string('-', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TOTAL", $"{(AmountService.ParseStringToDecimal(response[6]) / 100).ToString("F2")}", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Transaction Type: " + response[5], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Card Number: " + response[11], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Cardholder Name: " + response[13], "", width) });
            // Uses Contains, so the AID, LBL and ARC lines appear for any issuer text containing
            // MASTERCARD.
            if (response[12].Contains("MASTERCARD"))
            {
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AID: " + response[8], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("LBL: " + response[9], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("ARC: " + response[23], "", width) });
            }
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Bank: " + response[22], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Merchant number: " + response[19], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Terminal: " + response[20], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Num.OP: " + response[22], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Cod.Aut: " + response[25], "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            // The TRANSACTION CURRENCY heading prints even without a receipt string; only the
            // lines under it depend on rawResponse.Receipt.
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "TRANSACTION CURRENCY", "", width) });
            if (rawResponse.Receipt != null)
            {
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[3], "", width), TextSize = TextSize.MEDIUM, TextWeight = TextWeight.BOLD });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[2], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Exchange Rate", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[4], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Mark Up: " + receipt[5], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Commission " + receipt[6], "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Whole sale Exchange rate supplied by ", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receipt[7], "", width) });
                // This spacer belongs to the optional block, so without a receipt string the
                // Disclosure heading follows the currency heading directly.
                merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            }
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Disclosure/Declaration", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            if (response[12].Contains("MASTERCARD"))
            {
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("I have chosen not to use the MasterCard", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("currency conversion process and agree", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("that I will have no recourse against", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MasterCard concerning the currency", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("conversion or it's disclosure", "", width) });
            }
            else
            {
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("I accept that I have been offered a", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("choice of currencies for payment. I", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("accept the final selected transaction", "", width) });
                merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "currency is " + response[7], "", width) });
            }
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            // Under the AUTHORIZATION heading, two dashed rules enclose five blank lines, leaving
            // empty space on the printout.
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "AUTHORIZATION", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Merchant Receipt", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "--------------------", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "--------------------", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Merchant Receipt", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = new string(' ', width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "VAT Included", "", width) });
            merchantReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "Thank you for your visit", "", width) });
            return merchantReceipt;
        }
    }
}
