/*
 * Turns the semicolon-separated text that the payment terminal returns into MultiPayResponse
 * objects, with one method per operation: purchase, refund, void, reprint, last transaction, X
 * report and Z report. Each method splits its input on ';' and copies fields by fixed position
 * into the top-level response and, for all but the two reports, into a nested MultiPayReceipt. The
 * position layouts differ between operations, so a string must be parsed by the method that
 * matches the call that produced it. Every read goes through CheckValue, which turns a position
 * past the end into an empty string, so a short message never throws and simply leaves later
 * properties empty. No state is kept between calls.
 */
namespace MelveDex.Plugin.MultiPay.Standard
{
    /// <inheritdoc />
    internal class MultiPayMapperService : IMultiPayMapperService
    {
        /// <inheritdoc />
        public MultiPayResponse PurchaseMultiPayResponse(string response)
        {
            // Split keeps empty fields, so ';;' gives an empty string for the position between the
            // two semicolons, and no field is trimmed. A ';' inside a field value would shift
            // every later position by one. A null response throws here, before any CheckValue
            // guard is reached. An empty response gives a one-element array holding an empty
            // string, so every property ends up empty.
            string[] cMsgSplit = response.Split(';');

            // The purchase layout uses positions 0 to 63. Positions 0 to 21 fill the top-level
            // response, including BlankField at 6 and the STAN to ReferralTelephoneNumber block at
            // 13 to 21 that the refund and void layouts lack; 22 to 63 fill the receipt. The
            // top-level Amount comes from 1 and the receipt Amount from 58. Example: "T1;1000;00"
            // gives TerminalID "T1", Amount "1000", Result "00" and empty strings everywhere else.
            // Any fields after position 63 are ignored.
            return new MultiPayResponse()
            {
                TerminalID = CheckValue(cMsgSplit, 0),
                Amount = CheckValue(cMsgSplit, 1),
                Result = CheckValue(cMsgSplit, 2),
                DescriptiveInformation = CheckValue(cMsgSplit, 3),
                AcquirerCode = CheckValue(cMsgSplit, 4),
                Receipt = CheckValue(cMsgSplit, 5),
                BlankField = CheckValue(cMsgSplit, 6),
                Token = CheckValue(cMsgSplit, 7),
                CardData = CheckValue(cMsgSplit, 8),
                TransactionType = CheckValue(cMsgSplit, 9),
                AuthorizationCode = CheckValue(cMsgSplit, 10),
                HostDateTime = CheckValue(cMsgSplit, 11),
                AcquirerID = CheckValue(cMsgSplit, 12),
                STAN = CheckValue(cMsgSplit, 13),
                HostProgressiveNumber = CheckValue(cMsgSplit, 14),
                ActionCode = CheckValue(cMsgSplit, 15),
                ConversionRate = CheckValue(cMsgSplit, 16),
                TransactionCurrencyCode = CheckValue(cMsgSplit, 17),
                TransactionAmount = CheckValue(cMsgSplit, 18),
                DecimalDigits = CheckValue(cMsgSplit, 19),
                ReferralMerchantNumber = CheckValue(cMsgSplit, 20),
                ReferralTelephoneNumber = CheckValue(cMsgSplit, 21),
                ReceiptObject = new MultiPayReceipt()
                {
                    ReceiptHeader = CheckValue(cMsgSplit, 22),
                    ReceiptAddressLine1 = CheckValue(cMsgSplit, 23),
                    ReceiptAddressLine2 = CheckValue(cMsgSplit, 24),
                    OperationType = CheckValue(cMsgSplit, 25),
                    SignatureVerificationIndicator = CheckValue(cMsgSplit, 26),
                    CardType = CheckValue(cMsgSplit, 27),
                    MerchantNumber = CheckValue(cMsgSplit, 28),
                    AIIC = CheckValue(cMsgSplit, 29),
                    Date = CheckValue(cMsgSplit, 30),
                    Time = CheckValue(cMsgSplit, 31),
                    TML = CheckValue(cMsgSplit, 32),
                    STANTwo = CheckValue(cMsgSplit, 33),
                    MOD = CheckValue(cMsgSplit, 34),
                    BC = CheckValue(cMsgSplit, 35),
                    AUT = CheckValue(cMsgSplit, 36),
                    OPER = CheckValue(cMsgSplit, 37),
                    AuthResponseCode = CheckValue(cMsgSplit, 38),
                    ActionCode = CheckValue(cMsgSplit, 39),
                    PAN = CheckValue(cMsgSplit, 40),
                    PANSequenceNumber = CheckValue(cMsgSplit, 41),
                    ApplicationID = CheckValue(cMsgSplit, 42),
                    ApplicationPreferredName = CheckValue(cMsgSplit, 43),
                    ATC = CheckValue(cMsgSplit, 44),
                    TCC = CheckValue(cMsgSplit, 45),
                    TT = CheckValue(cMsgSplit, 46),
                    TrCC = CheckValue(cMsgSplit, 47),
                    UN = CheckValue(cMsgSplit, 48),
                    TVR = CheckValue(cMsgSplit, 49),
                    TC = CheckValue(cMsgSplit, 50),
                    IAD = CheckValue(cMsgSplit, 51),
                    AAC = CheckValue(cMsgSplit, 52),
                    ReceiptFooter = CheckValue(cMsgSplit, 53),
                    CourtesyMessage = CheckValue(cMsgSplit, 54),
                    ResultText = CheckValue(cMsgSplit, 55),
                    VerificationMethod = CheckValue(cMsgSplit, 56),
                    Currency = CheckValue(cMsgSplit, 57),
                    Amount = CheckValue(cMsgSplit, 58),
                    LocalAmountAndCurrency = CheckValue(cMsgSplit, 59),
                    ExchangeRate = CheckValue(cMsgSplit, 60),
                    MarkUpOnExchangeRate = CheckValue(cMsgSplit, 61),
                    TransactionCurrencyAndAmount = CheckValue(cMsgSplit, 62),
                    TermsAndConditions = CheckValue(cMsgSplit, 63),
                }
            };
        }

        /// <inheritdoc />
        public MultiPayResponse RefundMultiPayResponse(string response)
        {
            // Same split rules as the purchase parser: empty fields are kept, nothing is trimmed,
            // and null input throws here.
            string[] cMsgSplit = response.Split(';');

            // The refund layout is shorter at the top: it has no AcquirerCode or BlankField, so
            // Receipt moves to 4 and the top-level fields end with AcquirerID at 10. The receipt
            // then runs from 11 to 53 and, unlike the purchase layout, ends with ARQC. A purchase
            // string passed here would put almost every value in the wrong property without
            // raising any error.
            return new MultiPayResponse()
            {
                TerminalID = CheckValue(cMsgSplit, 0),
                Amount = CheckValue(cMsgSplit, 1),
                Result = CheckValue(cMsgSplit, 2),
                DescriptiveInformation = CheckValue(cMsgSplit, 3),
                Receipt = CheckValue(cMsgSplit, 4),
                Token = CheckValue(cMsgSplit, 5),
                CardData = CheckValue(cMsgSplit, 6),
                TransactionType = CheckValue(cMsgSplit, 7),
                AuthorizationCode = CheckValue(cMsgSplit, 8),
                HostDateTime = CheckValue(cMsgSplit, 9),
                AcquirerID = CheckValue(cMsgSplit, 10),
                ReceiptObject = new MultiPayReceipt()
                {
                    ReceiptHeader = CheckValue(cMsgSplit, 11),
                    ReceiptAddressLine1 = CheckValue(cMsgSplit, 12),
                    ReceiptAddressLine2 = CheckValue(cMsgSplit, 13),
                    OperationType = CheckValue(cMsgSplit, 14),
                    SignatureVerificationIndicator = CheckValue(cMsgSplit, 15),
                    CardType = CheckValue(cMsgSplit, 16),
                    MerchantNumber = CheckValue(cMsgSplit, 17),
                    AIIC = CheckValue(cMsgSplit, 18),
                    Date = CheckValue(cMsgSplit, 19),
                    Time = CheckValue(cMsgSplit, 20),
                    TML = CheckValue(cMsgSplit, 21),
                    STANTwo = CheckValue(cMsgSplit, 22),
                    MOD = CheckValue(cMsgSplit, 23),
                    BC = CheckValue(cMsgSplit, 24),
                    AUT = CheckValue(cMsgSplit, 25),
                    OPER = CheckValue(cMsgSplit, 26),
                    AuthResponseCode = CheckValue(cMsgSplit, 27),
                    ActionCode = CheckValue(cMsgSplit, 28),
                    PAN = CheckValue(cMsgSplit, 29),
                    PANSequenceNumber = CheckValue(cMsgSplit, 30),
                    ApplicationID = CheckValue(cMsgSplit, 31),
                    ApplicationPreferredName = CheckValue(cMsgSplit, 32),
                    ATC = CheckValue(cMsgSplit, 33),
                    TCC = CheckValue(cMsgSplit, 34),
                    TT = CheckValue(cMsgSplit, 35),
                    TrCC = CheckValue(cMsgSplit, 36),
                    UN = CheckValue(cMsgSplit, 37),
                    TVR = CheckValue(cMsgSplit, 38),
                    TC = CheckValue(cMsgSplit, 39),
                    IAD = CheckValue(cMsgSplit, 40),
                    AAC = CheckValue(cMsgSplit, 41),
                    ReceiptFooter = CheckValue(cMsgSplit, 42),
                    CourtesyMessage = CheckValue(cMsgSplit, 43),
                    ResultText = CheckValue(cMsgSplit, 44),
                    VerificationMethod = CheckValue(cMsgSplit, 45),
                    Currency = CheckValue(cMsgSplit, 46),
                    Amount = CheckValue(cMsgSplit, 47),
                    LocalAmountAndCurrency = CheckValue(cMsgSplit, 48),
                    ExchangeRate = CheckValue(cMsgSplit, 49),
                    MarkUpOnExchangeRate = CheckValue(cMsgSplit, 50),
                    TransactionCurrencyAndAmount = CheckValue(cMsgSplit, 51),
                    TermsAndConditions = CheckValue(cMsgSplit, 52),
                    ARQC = CheckValue(cMsgSplit, 53),
                }
            };
        }

        /// <inheritdoc />
        public MultiPayResponse VoidMultiPayResponse(string response)
        {
            // Split as in the other parsers; a null response throws here.
            string[] cMsgSplit = response.Split(';');

            // The void layout keeps AcquirerCode at 4 and Receipt at 5 but has no card,
            // authorization or host fields at the top, so the receipt starts right after, at 6,
            // and runs to ARQC at 48. Its receipt fields are in the same order as in the refund
            // layout, only five positions earlier.
            return new MultiPayResponse()
            {
                TerminalID = CheckValue(cMsgSplit, 0),
                Amount = CheckValue(cMsgSplit, 1),
                Result = CheckValue(cMsgSplit, 2),
                DescriptiveInformation = CheckValue(cMsgSplit, 3),
                AcquirerCode = CheckValue(cMsgSplit, 4),
                Receipt = CheckValue(cMsgSplit, 5),
                ReceiptObject = new MultiPayReceipt()
                {
                    ReceiptHeader = CheckValue(cMsgSplit, 6),
                    ReceiptAddressLine1 = CheckValue(cMsgSplit, 7),
                    ReceiptAddressLine2 = CheckValue(cMsgSplit, 8),
                    OperationType = CheckValue(cMsgSplit, 9),
                    SignatureVerificationIndicator = CheckValue(cMsgSplit, 10),
                    CardType = CheckValue(cMsgSplit, 11),
                    MerchantNumber = CheckValue(cMsgSplit, 12),
                    AIIC = CheckValue(cMsgSplit, 13),
                    Date = CheckValue(cMsgSplit, 14),
                    Time = CheckValue(cMsgSplit, 15),
                    TML = CheckValue(cMsgSplit, 16),
                    STANTwo = CheckValue(cMsgSplit, 17),
                    MOD = CheckValue(cMsgSplit, 18),
                    BC = CheckValue(cMsgSplit, 19),
                    AUT = CheckValue(cMsgSplit, 20),
                    OPER = CheckValue(cMsgSplit, 21),
                    AuthResponseCode = CheckValue(cMsgSplit, 22),
                    ActionCode = CheckValue(cMsgSplit, 23),
                    PAN = CheckValue(cMsgSplit, 24),
                    PANSequenceNumber = CheckValue(cMsgSplit, 25),
                    ApplicationID = CheckValue(cMsgSplit, 26),
                    ApplicationPreferredName = CheckValue(cMsgSplit, 27),
                    ATC = CheckValue(cMsgSplit, 28),
                    TCC = CheckValue(cMsgSplit, 29),
                    TT = CheckValue(cMsgSplit, 30),
                    TrCC = CheckValue(cMsgSplit, 31),
                    UN = CheckValue(cMsgSplit, 32),
                    TVR = CheckValue(cMsgSplit, 33),
                    TC = CheckValue(cMsgSplit, 34),
                    IAD = CheckValue(cMsgSplit, 35),
                    AAC = CheckValue(cMsgSplit, 36),
                    ReceiptFooter = CheckValue(cMsgSplit, 37),
                    CourtesyMessage = CheckValue(cMsgSplit, 38),
                    ResultText = CheckValue(cMsgSplit, 39),
                    VerificationMethod = CheckValue(cMsgSplit, 40),
                    Currency = CheckValue(cMsgSplit, 41),
                    Amount = CheckValue(cMsgSplit, 42),
                    LocalAmountAndCurrency = CheckValue(cMsgSplit, 43),
                    ExchangeRate = CheckValue(cMsgSplit, 44),
                    MarkUpOnExchangeRate = CheckValue(cMsgSplit, 45),
                    TransactionCurrencyAndAmount = CheckValue(cMsgSplit, 46),
                    TermsAndConditions = CheckValue(cMsgSplit, 47),
                    ARQC = CheckValue(cMsgSplit, 48),
                }
            };
        }

        /// <inheritdoc />
        public MultiPayResponse RePrintMultiPayResponse(string response)
        {
            // Split as in the other parsers; a null response throws here.
            string[] cMsgSplit = response.Split(';');

            // The reprint layout holds only Receipt at 0, followed by the receipt fields at 1 to
            // 43 in the same order as the refund and void layouts. No terminal, amount or result
            // properties are assigned here.
            return new MultiPayResponse()
            {
                Receipt = CheckValue(cMsgSplit, 0),
                ReceiptObject = new MultiPayReceipt()
                {
                    ReceiptHeader = CheckValue(cMsgSplit, 1),
                    ReceiptAddressLine1 = CheckValue(cMsgSplit, 2),
                    ReceiptAddressLine2 = CheckValue(cMsgSplit, 3),
                    OperationType = CheckValue(cMsgSplit, 4),
                    SignatureVerificationIndicator = CheckValue(cMsgSplit, 5),
                    CardType = CheckValue(cMsgSplit, 6),
                    MerchantNumber = CheckValue(cMsgSplit, 7),
                    AIIC = CheckValue(cMsgSplit, 8),
                    Date = CheckValue(cMsgSplit, 9),
                    Time = CheckValue(cMsgSplit, 10),
                    TML = CheckValue(cMsgSplit, 11),
                    STANTwo = CheckValue(cMsgSplit, 12),
                    MOD = CheckValue(cMsgSplit, 13),
                    BC = CheckValue(cMsgSplit, 14),
                    AUT = CheckValue(cMsgSplit, 15),
                    OPER = CheckValue(cMsgSplit, 16),
                    AuthResponseCode = CheckValue(cMsgSplit, 17),
                    ActionCode = CheckValue(cMsgSplit, 18),
                    PAN = CheckValue(cMsgSplit, 19),
                    PANSequenceNumber = CheckValue(cMsgSplit, 20),
                    ApplicationID = CheckValue(cMsgSplit, 21),
                    ApplicationPreferredName = CheckValue(cMsgSplit, 22),
                    ATC = CheckValue(cMsgSplit, 23),
                    TCC = CheckValue(cMsgSplit, 24),
                    TT = CheckValue(cMsgSplit, 25),
                    TrCC = CheckValue(cMsgSplit, 26),
                    UN = CheckValue(cMsgSplit, 27),
                    TVR = CheckValue(cMsgSplit, 28),
                    TC = CheckValue(cMsgSplit, 29),
                    IAD = CheckValue(cMsgSplit, 30),
                    AAC = CheckValue(cMsgSplit, 31),
                    ReceiptFooter = CheckValue(cMsgSplit, 32),
                    CourtesyMessage = CheckValue(cMsgSplit, 33),
                    ResultText = CheckValue(cMsgSplit, 34),
                    VerificationMethod = CheckValue(cMsgSplit, 35),
                    Currency = CheckValue(cMsgSplit, 36),
                    Amount = CheckValue(cMsgSplit, 37),
                    LocalAmountAndCurrency = CheckValue(cMsgSplit, 38),
                    ExchangeRate = CheckValue(cMsgSplit, 39),
                    MarkUpOnExchangeRate = CheckValue(cMsgSplit, 40),
                    TransactionCurrencyAndAmount = CheckValue(cMsgSplit, 41),
                    TermsAndConditions = CheckValue(cMsgSplit, 42),
                    ARQC = CheckValue(cMsgSplit, 43),
                }
            };
        }

        /// <inheritdoc />
        public MultiPayResponse GetLastTransMultiPayResponse(string response)
        {
            // Split as in the other parsers; a null response throws here.
            string[] cMsgSplit = response.Split(';');

            // The last-transaction layout is short: Result and ResultDescription at 0 and 1, then
            // eight receipt fields at 2 to 9. OnlineOfflineIndicator is filled only by this
            // method, and the amount here goes to the receipt's Amount, not the top-level one.
            // Example: a message with three fields fills Result, ResultDescription and
            // OperationType and leaves the other seven properties empty.
            return new MultiPayResponse()
            {
                Result = CheckValue(cMsgSplit, 0),
                ResultDescription = CheckValue(cMsgSplit, 1),
                ReceiptObject = new MultiPayReceipt()
                {
                    OperationType = CheckValue(cMsgSplit, 2),
                    Date = CheckValue(cMsgSplit, 3),
                    Time = CheckValue(cMsgSplit, 4),
                    STANTwo = CheckValue(cMsgSplit, 5),
                    OnlineOfflineIndicator = CheckValue(cMsgSplit, 6),
                    PAN = CheckValue(cMsgSplit, 7),
                    Amount = CheckValue(cMsgSplit, 8),
                    ResultText = CheckValue(cMsgSplit, 9),
                }
            };
        }

        /// <inheritdoc />
        public MultiPayResponse XReportMultiPayResponse(string response)
        {
            // Split as in the other parsers; a null response throws here.
            string[] cMsgSplit = response.Split(';');

            // The X report layout has eight fields, 0 to 7, all on the top-level response, and no
            // ReceiptObject is created. It matches the Z report layout position for position.
            return new MultiPayResponse()
            {
                BankActivationCount = CheckValue(cMsgSplit, 0),
                TerminalID = CheckValue(cMsgSplit, 1),
                ABI = CheckValue(cMsgSplit, 2),
                SUM = CheckValue(cMsgSplit, 3),
                Result = CheckValue(cMsgSplit, 4),
                TransactionDescription = CheckValue(cMsgSplit, 5),
                Receipt = CheckValue(cMsgSplit, 6),
                EmptyField = CheckValue(cMsgSplit, 7),
            };
        }

        /// <inheritdoc />
        public MultiPayResponse ZReportMultiPayResponse(string response)
        {
            // Split as in the other parsers; a null response throws here.
            string[] cMsgSplit = response.Split(';');

            // Same eight-field layout as the X report, so for the same input both methods return
            // objects with equal values.
            return new MultiPayResponse()
            {
                BankActivationCount = CheckValue(cMsgSplit, 0),
                TerminalID = CheckValue(cMsgSplit, 1),
                ABI = CheckValue(cMsgSplit, 2),
                SUM = CheckValue(cMsgSplit, 3),
                Result = CheckValue(cMsgSplit, 4),
                TransactionDescription = CheckValue(cMsgSplit, 5),
                Receipt = CheckValue(cMsgSplit, 6),
                EmptyField = CheckValue(cMsgSplit, 7),
            };
        }

        /// <summary>
        /// This method is used to get the value at a specific index, or an empty string if the index does not exist.
        /// </summary>
        /// <param name="pMessage">The array of strings.</param>
        /// <param name="pPosition">The position.</param>
        /// <returns>The value at the position, or an empty string if the position does not exist.</returns>
        private string CheckValue(string[] pMessage, int pPosition)
        {
            // The try turns a failed array read into an empty string. An array from Split is never
            // null, so the case caught is a position outside the array, such as 30 on a 10-field
            // message, or a negative position.
            try
            {
                // A position inside the array returns the field as it is, which can itself be
                // empty when the message had two adjacent separators.
                return pMessage[pPosition];
            }
            catch
            {
                // A missing field and an empty field both come back as an empty string, so callers
                // cannot tell a short message from one with blank values.
                return string.Empty;
            }
        }
    }
}
