/*
 * Turns a Baxi result into a readable message and a boolean flag, chosen by a numeric source plus
 * a reason string and a response code. GetResultDetails is the only public entry point; it picks a
 * lookup table by source. Source 0 uses the response-code table, source 1 a short busy/cancel
 * table, and source 3 the detailed reason table, which can fall back to the response-code table.
 * Source 4 recognises only "Z4", and source 5 consults the response-code table with refund wording
 * when the reason starts with "1:0". No state is kept, so calls are independent and can be made in
 * any order.
 */
using System;

namespace MelveDex.Plugin.Nets.Baxi
{
    /// <summary>
    /// Every lookup returns a (message, flag) pair, and an unmatched input gives an empty message.
    /// The flag for an unmatched input depends on which table missed: the response-code table and
    /// the source-1 table give true, while the other paths give false.
    /// </summary>
    class RejectionReasons
    {
        /// <summary>
        /// Dispatches on source; string comparisons in all the switches are exact and
        /// case-sensitive, so "z4" does not match "Z4". Only source 5 forwards isRefund, so source
        /// 0 always gets the non-refund wording: responseCode "25" yields "Record not found."
        /// through source 0 but "Original Transaction not found." through source 5 with isRefund
        /// true.
        /// </summary>
        public static (string, bool) GetResultDetails(int source, string reason, string responseCode, bool isRefund = false)
        {
            switch (source)
            {
                // Source 0 ignores reason completely, and an unknown response code here yields
                // ("", true) from the response-code table's default.
                case 0:
                    return GetResponseCodeDetails(responseCode);
                // Source 1 covers only busy and cancel reasons with a smaller table than source 3,
                // so "1:1" reads "Busy ADM" here but "Busy completing last transaction" through
                // source 3. A null reason falls to the default branch rather than throwing.
                case 1:
                    switch (reason)
                    {
                        case "1:0":
                            return ("Busy", true);
                        case "1:1":
                            return ("Busy ADM", true);
                        case "2:0":
                            return ("Cancelled", false);
                        // An unmatched reason under source 1 returns true, unlike the outer
                        // default, which returns false.
                        default:
                            return ("", true);
                    }
                // Source 2 always returns ("", false), whatever reason and responseCode contain.
                case 2:
                    return ("", false);
                // Reason and response code are both passed on so that "3:2"-prefixed reasons can
                // reach the response-code table from inside the ITU lookup.
                case 3:
                    return GetITUResponseDetails(reason, responseCode);
                // The "Z4" text here is a shorter message than the one the response-code table
                // gives for "Z4"; both carry a false flag. Any other code under source 4 gives an
                // empty message.
                case 4:
                    if (responseCode == "Z4") return ("Transaction rejected by chip card application.", false);
                    return ("", false);
                // A prefix test is used, so "1:0" and longer reasons beginning with "1:0" both
                // qualify. A null reason throws here, because StartsWith is called on it. This is
                // the only path that passes isRefund through.
                case 5:
                    if (reason.StartsWith("1:0")) return GetResponseCodeDetails(responseCode, isRefund);
                    return ("", false);
                default:
                    return ("", false);
            }
        }

        /// <summary>
        /// Maps the detailed "group:detail" reason strings. Busy states, most "3:x" reasons and all
        /// "4:x" and "5:x" reasons carry true. Cancellations and the bare "3:0" rejection carry
        /// false.
        /// </summary>
        private static (string, bool) GetITUResponseDetails(string reason, string responseCode)
        {
            switch (reason)
            {
                case "1:0":
                    return ("Busy", true);
                case "1:1":
                    return ("Busy completing last transaction", true);
                case "1:2":
                    return ("Busy in menu", true);
                case "1:3":
                    return ("Busy management", true);
                case "2:0":
                    return ("Cancelled", false);
                case "2:1":
                    return ("Cancelled by cancel key pressed", false);
                case "2:2":
                    return ("Cancelled by smart card removed", false);
                case "3:0":
                    return ("Transaction rejected", false);
                case "3:1":
                    return ("Wrong card state, no purchase possible", true);
                // The exact reason "3:2" returns this fixed text and never consults responseCode.
                // Only longer reasons that begin with "3:2" reach the response-code lookup in the
                // default branch.
                case "3:2":
                    return ("Response code received by terminal", true);
                case "3:3":
                    return ("Duplicate transaction", true);
                case "3:4":
                    return ("EOT not possible", true);
                case "3:5":
                    return ("Fallback not allowed", true);
                case "3:6":
                    return ("Card read error", true);
                case "3:7":
                    return ("Power up SMC failed", true);
                case "3:8":
                    return ("Printer buffer full", true);
                case "3:9":
                    return ("Reference number did not match", true);
                case "3:10":
                    return ("Transaction type mismatch", true);
                case "3:11":
                    return ("Try without PBA", true);
                case "4:0":
                    return ("Parameter error", true);
                case "4:1":
                    return ("Amount too low", true);
                case "4:2":
                    return ("Amount too high", true);
                case "4:3":
                    return ("Wrong amount", true);
                case "4:4":
                    return ("Invalid operator", true);
                case "4:5":
                    return ("Max operators", true);
                case "4:6":
                    return ("Parse failure", true);
                case "4:7":
                    return ("ITU in low power", true);
                case "5:0":
                    return ("Timeout", true);
                case "5:1":
                    return ("PAN mismatch", true);
                case "5:2":
                    return ("Pending reconciliation", true);
                // Reached only for reasons matching no exact case. For example, reason "3:2:51"
                // starts with "3:2", so responseCode "51" yields ("Insufficient funds.", false).
                // Reason "9:9" yields ("", false). A null reason throws here, because switching on
                // null lands in default and then StartsWith is called on it.
                default:
                    if (reason.StartsWith("3:2")) return GetResponseCodeDetails(responseCode);
                    return ("", false);
            }
        }

        /// <summary>
        /// Looks up a two-character response code, which may be numeric ("51") or alphanumeric
        /// ("9A", "Z4"). isRefund changes only the text, and only for codes 00/02, 25, 58, 61 and
        /// 86. In every one of these cases the flag stays the same as in the non-refund branch.
        /// </summary>
        private static (string, bool) GetResponseCodeDetails(string responseCode, bool isRefund = false)
        {
            switch (responseCode)
            {
                // "00" and "02" share one branch, so both report approval, or "Reversal accepted"
                // when isRefund is set. Either way the flag is false.
                case "00":
                case "02":
                    if (isRefund) return ("Reversal accepted", false);
                    return ("Transaction Approved.", false);
                case "03":
                    return ("Wrong redeemer.", true);
                case "07":
                    return ("Card blocked.", false);
                case "05":
                    return ("Transaction declined by card issuer. The cardholder must contact his card provider.", false);
                case "11":
                    return ("VIP cards accepted. Card issuer accepts cards with special condition.", false);
                case "12":
                    return ("Rejected transaction. Service invalid for this card.", true);
                case "13":
                    return ("Invalid amount.", true);
                case "14":
                    return ("Invalid card number.", true);
                case "15":
                    return ("Issuer does not exist.", true);
                case "17":
                    return ("Transaction aborted by card holder.", false);
                case "19":
                    return ("Card reading error. Please try again.", true);
                case "20":
                    return ("Transaction aborted. Invalid host response from card issuer.", true);
                case "21":
                    return ("Cancellation rejected.", true);
                case "22":
                    return ("Suspect malfunction.", true);
                // An example of a code whose text depends on isRefund: "25" with isRefund true
                // returns "Original Transaction not found.", otherwise "Record not found."; both
                // return true.
                case "25":
                    if (isRefund) return ("Original Transaction not found.", true);
                    return ("Record not found.", true);
                case "29":
                    return ("\"Session number\" too low.", true);
                case "30":
                    return ("Format error.", true);
                // Several codes collapse into one message, so callers cannot recover the original
                // code from the text alone. "33" and "54" both give "Card expired.", and the same
                // happens for "52"/"53"/"62"/"93" and "77"/"D3".
                case "33":
                case "54":
                    return ("Card expired.", false);
                case "34":
                    return ("Wrong card number check digit.", true);
                case "40":
                    return ("Unknown processing code.", true);
                case "41":
                    return ("Card blocked. Lost card.", false);
                case "43":
                    return ("Card blocked. Stolen card.", false);
                case "51":
                    return ("Insufficient funds.", false);
                case "52":
                case "53":
                case "62":
                case "93":
                    return ("Service not supported.", true);
                case "55":
                    return ("Wrong PIN. Customer may retry PIN entry.", true);
                case "56":
                    return ("Card error. Contact card issuer.", true);
                case "57":
                    return ("Service not supported. This error occurs when manually entering card data of foreign cards. The cardholder must contact their bank.", true);
                // The refund text for "58" begins with a space, which is returned as part of the
                // message.
                case "58":
                    if (isRefund) return (" No previous transaction.", true);
                    return ("Service not supported in this business. Terminal is inactive in Baxbis. Maybe due to unpaid invoice.", true);
                case "61":
                    if (isRefund) return ("Return amount is higher than sum of previous amount.", true);
                    return ("Insufficient funds. No more available funds in STIP mode.", true);
                case "63":
                    return ("Security authentication failed. Contact card issuer.", true);
                case "65":
                    return ("Too many transactions. The cardholder is rejected because of no more transactions allowed in STIP mode.", true);
                case "67":
                    return ("Card blocked in the local area.", true);
                case "68":
                    return ("Response received too late", true);
                case "69":
                    return ("'Special characters' entered in the receipt format(eg `$ #). Remove 'special characters' - perform reconciliation.", true);
                case "75":
                    return ("No more PIN try. The PIN has been entered wrong 4 times in sequence.", true);
                case "76":
                    return ("Invalid Cancellation", true);
                case "77":
                case "D3":
                    return ("MAC error.", true);
                case "78":
                    return ("Updating. Please try again.", true);
                case "80":
                    return ("Track 3 not active.", true);
                case "81":
                    return ("Security threat found.", true);
                case "82":
                    return ("Wrong card format.", true);
                case "83":
                    return ("Incorrect \"Session number\".", true);
                case "84":
                    return ("Terminal malfunction.", true);
                case "85":
                    return ("Terminal management necessary before reconciliation.", true);
                case "86":
                    if (isRefund) return ("Original Transaction already reversed. BBS has already received and approved a reversal message for the original transaction, and no further financial transaction is made for this duplicate.", true);
                    return ("Original transaction already approved.", true);
                case "87":
                    return ("Terminal site must be reconciled. Site not reconciled within last 7 days.", true);
                case "88":
                    return ("PIN based card. The card is PIN based, but the transaction didn't include a PIN block.", true);
                case "89":
                    return ("Signature based card. The transaction includes a PIN block, but Nets PSP are not allowed to verify / reencrypt PIN on this card.", true);
                case "90":
                    return ("Reconciliation in progress.", true);
                case "91":
                    return ("Issuer inoperative. The card must be authorized by the issuer, but the issuer is not possible to reach.", true);
                case "92":
                    return ("Unknown card issuerr, wrong routing parameter. Might also be due to manual input of card data with too few digits or wrong luhn digit", true);
                case "95":
                    return ("Technical error in host system (overflow). Perform reconciliation.", true);
                case "96":
                    return ("System malfunction. Error on Nets PSP server/services.", true);
                case "98":
                    return ("Read-write errors in cards.", true);
                case "99":
                    return ("Invalid card.", true);
                case "9A":
                    return ("Timestamp in transaction differs more than permitted(+/- 75 minutes).", true);
                case "9B":
                    return ("BankAxept: Too many accumulated fallbacks from the same TID. Retry not possible", true);
                case "9C":
                    return ("BankAxept: Fallback transaction due to chip read error. Try again.", true);
                case "9D":
                    return ("BankAxept: Terminal is closed.", true);
                case "9F":
                    return ("Token not found.", true);
                case "A0":
                    return ("Card error.", true);
                case "A1":
                    return ("Card not found in issuer database.", true);
                case "A2":
                    return ("Central database error (BBS host)", true);
                case "A3":
                case "A4":
                case "A5":
                case "AD":
                case "AF":
                    // Five distinct codes share this message and its false flag. "AG" carries a
                    // different message and returns true.
                    return ("Fraudelent card.", false);
                case "A9":
                    return ("Wrong encryption key.", true);
                case "AA":
                    return ("Card not activated.", false);
                case "AB":
                    return ("Wrong card type.", false);
                case "AC":
                    return ("Card blocked.", false);
                case "AE":
                    return ("Account blocked.", false);
                case "AG":
                    return ("Fraudelent card. An ATM will swallow card.", true);
                case "B0":
                    return ("Baltus' connection error.", true);
                case "B1":
                case "B2":
                    return ("REG NO. unknown.", true);
                case "B3":
                    return ("Baltus' error.", true);
                case "C0":
                    return ("Chip card blocked.", false);
                case "C1":
                    return ("Chip card error.", false);
                case "C2":
                    return ("Chip card almost full.", false);
                case "C3":
                    return ("Chip card full.", false);
                case "D0":
                    return ("Encryption key error.", true);
                case "D1":
                    return ("Unable to authenticate PIN.", true);
                case "D2":
                    return ("EMV security error.", true);
                case "E0":
                    return ("Card is stuck in the card reader.", true);
                case "E1":
                    return ("Card reader error.", true);
                case "E2":
                    return ("Format error.", true);
                case "E3":
                    return ("Error in reconciliation sequence.", true);
                case "E4":
                    return ("Error updating software.", true);
                case "F1":
                    return ("Card blacklisted. The card is rejected because of a record on the exception file.", false);
                case "F2":
                    return ("Incorrect KID.", true);
                case "F3":
                    return ("KID missing.", true);
                case "F4":
                    return ("Terminal is closed due to that invoice is not paid or Terminal is blocked due to fraudlent terminal.Blocked on security module level", true);
                case "F5":
                    return ("Duplicate hardware with same TID. Load dataset to correct error.", true);
                case "G4":
                    return ("Bank Axept No Fallback.", true);
                case "G5":
                    return ("Bank Axept: EMV terminal generates fallback on Track 3.", true);
                case "G6":
                    return ("Bank Axept: Non EMV terminal generates fallback on Track 3.", true);
                case "G8":
                    return ("Contactless card - online PIN required. Numbers of Contactless transaction is exceeded. \"Fallback\" to chip+PIN is required to reset counter.", false);
                case "G9":
                    return ("Mobile Contacless. Number of Contactless NoCVM is exceeded. Password required.", false);
                case "GA":
                    return ("Contactless card. Chip+PIN is required.", false);
                case "Y1":
                    return ("Offline approved.", false);
                case "Y3":
                    return ("Offline approved after having tried to do the transaction online.", false);
                case "Z1":
                    return ("Offline rejected (rejected without trying online).", false);
                case "Z3":
                    return ("Offline rejected after having tried to do the transaction online.", false);
                case "Z4":
                    return ("Transaction rejected by card (after online approval). The transaction is actually approved online, but the card decides to reject the transaction", false);
                // Unknown response codes, including null, yield an empty message with the flag set
                // to true. Callers reached through GetResultDetails source 0 or 5 therefore see
                // true for any unrecognised code.
                default:
                    return ("", true);
            }
        }
    }
}
