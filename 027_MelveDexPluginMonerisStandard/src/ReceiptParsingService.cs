/*
 * Builds printable gift-card receipts from an ErnexReceipt returned by the payment library, as
 * lists of fixed-width text lines. Each public builder (purchase, void/refund, activation,
 * deactivation, inquiry) reads the receipt's language code, picks English labels for codes 3, 5
 * and 7 or French labels for 4, 6 and 8, and emits lines through ReceiptService.AlignLine and
 * CenterLine. Private helpers supply the card description, masked card number, formatted date,
 * time and amount, and the transaction type name. The line width is read from settings once, at
 * construction, and every line uses it. Customer copies also write the receipt's raw fields to the
 * plugin logger.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Moneris;
using System;
using System.Globalization;


namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Holds no per-transaction state, so one instance can build any number of receipts; the only
    /// instance data are the two injected services and the width captured when it was created.
    /// </summary>
    internal class ReceiptParsingService : IReceiptParsingService
    {
        /// <summary>
        /// Read once in the constructor for the width and again on every receipt build for the
        /// terminal ID, so a terminal ID change in settings shows up on the next receipt.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Used only by LogReceiptData.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Passed to every AlignLine and CenterLine call. It is internal and not readonly, so code
        /// in the same assembly can change it after construction and the next receipt built will
        /// use the new width.
        /// </summary>
        internal int _receiptWidth;

        /// <summary>
        /// Both services must be non-null. The settings service is called here, so a null settings
        /// service fails at construction rather than at the first receipt.
        /// </summary>
        internal ReceiptParsingService(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            // Captured once: a later change to the ReceiptLineWidth setting does not reach this
            // instance unless _receiptWidth is set again.
            _receiptWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
        }

        /// <summary>
        /// Produces a purchase receipt. The header shows the terminal ID, the transaction type name
        /// and the approval result, followed by the card, the amount charged and, on approval, the
        /// remaining balance. The footer shows date and time, host reference, batch and a thank-you
        /// line with the cardholder name. The copy label is added last. If the language code
        /// matches neither group, the returned receipt has no lines.
        /// </summary>
        public Receipt GetPurchaseReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, string totalAmount, CurrencyCode currencyCode)
        {
            Receipt receipt = new Receipt(type);
            // The code is compared as a string below. GetCardDescription later parses it as an
            // integer, which succeeds here because a branch runs only after the code matched one
            // of the listed digits.
            string language = monerisReceipt.GetLanguage();

            // Codes 3, 5 and 7 select the English layout. The same three values make IsEnglish
            // return true, so the card description chosen later follows the same language as the
            // labels.
            if (language.Equals("3") || language.Equals("5") || language.Equals("7"))
            {
                // The terminal ID comes from plugin settings, not from the host receipt, so it
                // reflects the current configuration at the time the receipt is built.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                // AlignLine with two empty texts is used throughout as the blank separator line at
                // the receipt width.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The host's two-character type code is turned into an English name; an unknown
                // code prints "Invalid transaction type".
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(GetTransactionType(monerisReceipt.GetTransType()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // Exact, case-sensitive comparison with the host's display text. Any other text,
                // including a differently cased "approved", takes the declined path.
                if (monerisReceipt.GetDisplayText() == "Approved")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                else
                {
                    // On the declined path the fixed word is printed first, then the host's own
                    // display text on the next line, so the reason the host gave is still visible.
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Declined", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Description:", "", _receiptWidth) });
                // Printed alone on its line under the label; it is empty when no card code has a
                // record type matching the language (see GetCardDescription).
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                // Shows only what follows the first four characters of the host's masked number,
                // behind twelve asterisks; an empty or too short value leaves the right side
                // blank.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The amount is the host's benefit value run through FormatAmount, then the
                // currency code's enum name, for example "12.50 CAD" when the enum member is named
                // CAD.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Purchase Amount: ", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                // Uses the same benefit value as the purchase line, so the two lines always show
                // the same figure.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Applied to Gift Card: ", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // The balance block appears only on approval, so a declined receipt goes straight
                // from the amounts to the date line.
                if (monerisReceipt.GetDisplayText() == "Approved")
                {
                    // The balance is printed as the host sent it, without FormatAmount, so its
                    // decimal places follow the host text.
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Balance: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                }
                // Date goes on the left and time on the right. Both helpers use ParseExact, so a
                // host date or time in any other shape throws and no receipt is returned.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Reference#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Batch#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The cardholder name is inserted as sent; if it is empty the line reads "Thank
                // you, " centered.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Thank you, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // The copy label depends on the caller's ReceiptType. Logging happens only for the
                // customer copy, so building both copies of one transaction writes the receipt
                // data once.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** CARDHOLDER COPY ***", _receiptWidth) });
                    // Runs after all lines are added; if logging throws, the built receipt is lost
                    // to the caller because the return below is not reached.
                    LogReceiptData(monerisReceipt);
                }
                // A ReceiptType that is neither Customer nor Merchant gets no copy label at all.
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** MERCHANT COPY ***", _receiptWidth) });
                }
            }
            else if (language.Equals("4") || language.Equals("6") || language.Equals("8"))
            {
                // Codes 4, 6 and 8 select the French layout. It follows the English order, but
                // with no blank line between the type name and the approval result, and with the
                // display text printed again after the approval block.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(GetTransactionType(monerisReceipt.GetTransType()), _receiptWidth) });

                // Compared with the accented French word; any other text, including one without
                // the accent, takes the non-approved path.
                if (monerisReceipt.GetDisplayText() == "Approuvé")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                else
                {
                    // As in English, a fixed word first, then the host's display text on the next
                    // line.
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Diminué", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Description de la carte:", "", _receiptWidth) });
                // IsEnglish returns false for these codes, so the description comes from the
                // record type chosen for non-English receipts.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Carte#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The French amount lines use the same benefit value and FormatAmount call as the
                // English ones.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Achat Montant: ", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Appliqué à la carte cadeau: ", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // The balance lines are added only when the French approval word matched.
                if (monerisReceipt.GetDisplayText() == "Approuvé")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde de la carte: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                }
                // The month name in ParseDate comes from the thread's current culture, not from
                // the receipt language, so a French receipt can show an English month and the
                // reverse.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Ref#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Lot#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Same layout as the English thank-you line, with the cardholder name appended
                // verbatim.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Merci, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Same copy-label and logging rule as the English branch, with French labels.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE DU TITULAIRE DE LA CARTE ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE MARCHAND ***", _receiptWidth) });
                }
            }
            // Reached for every language code; with an unmatched code the receipt holds only its
            // type and no lines.
            return receipt;
        }

        /// <summary>
        /// Parses the amount using the invariant culture and renders it with two decimals, for
        /// example "7" becomes "7.00". Text that does not parse, including null, prints "Invalid
        /// Amount" instead of throwing.
        /// </summary>
        private string FormatAmount(string amount)
        {
            // NumberStyles.Number accepts a leading sign, a decimal point and thousands
            // separators, so "1,234.5" parses to 1234.5.
            if (decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
            {
                // "F2" writes no group separators and uses the current culture's decimal
                // separator, so 1234.5 prints as "1234.50" under an English culture.
                return result.ToString("F2");
            }
            return "Invalid Amount";
        }

        /// <summary>
        /// Builds the receipt for voids and refunds; the transaction type name from the host code
        /// (for example "21" gives "Void") is used both as the title and inside the amount label.
        /// Structure, approval test, balance rule and copy handling match the purchase receipt. An
        /// unmatched language code again yields a receipt with no lines.
        /// </summary>
        public Receipt GetVoidRefundReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, string totalAmount, CurrencyCode currencyCode)
        {
            Receipt receipt = new Receipt(type);
            string language = monerisReceipt.GetLanguage();

            // Same language grouping as the purchase receipt; the English layout follows.
            if (language.Equals("3") || language.Equals("5") || language.Equals("7"))
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The interpolation only wraps the returned name; the title is the same as in the
                // purchase receipt.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // Exact match with "Approved", as in the purchase receipt.
                if (monerisReceipt.GetDisplayText() == "Approved")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Declined", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Description:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                // The original and the current reference lines both read the host reference
                // number, so the same value is printed twice.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Original Reference#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"{GetTransactionType(monerisReceipt.GetTransType())} Amount: ", "", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // The card balance appears only on approval.
                if (monerisReceipt.GetDisplayText() == "Approved")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Balance: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                }
                // ParseExact date and time as elsewhere; malformed host text throws.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Reference#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Batch#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Thank you, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // Customer copies add the cardholder label and log the raw receipt data.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** CARDHOLDER COPY ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** MERCHANT COPY ***", _receiptWidth) });
                }
            }
            else if (language.Equals("4") || language.Equals("6") || language.Equals("8"))
            {
                // French layout; it prints the display text twice like the French purchase
                // receipt, and places the original reference after the card number block.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });

                // Compared with the accented French approval word.
                if (monerisReceipt.GetDisplayText() == "Approuvé")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                else
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Diminué", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                }
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Description de la carte:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Carte#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Reads the same host reference number as the "Ref#" line further down.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("# de référence d'origine: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                // The label joins the French word with the English transaction type name, since
                // GetTransactionType has only English names.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine($"Montant {GetTransactionType(monerisReceipt.GetTransType())}: ", $"{FormatAmount(monerisReceipt.GetBenefit())} {currencyCode.ToString()}", _receiptWidth) });
                // This line uses the host's initial amount printed as sent, while the line above
                // uses the benefit value passed through FormatAmount, so the two can differ in
                // value and in decimals.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Appliqué à la carte cadeau: ", $"{monerisReceipt.GetInitialAmount()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });

                // The balance is shown only on approval.
                if (monerisReceipt.GetDisplayText() == "Approuvé")
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde de la carte: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                }
                // Same date and time line as the English layout, with the same current-culture
                // month name.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Ref#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Lot#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Merci, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // French copy labels; only the customer copy triggers logging.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE DU TITULAIRE DE LA CARTE ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE MARCHAND ***", _receiptWidth) });
                }
            }

            // Returns an empty receipt when the language code matched neither group.
            return receipt;
        }

        /// <summary>
        /// Builds the activation receipt. Unlike purchase and void, it has no approval test: the
        /// host display text is printed as is, and the balance and balance-due lines always appear.
        /// The caller's transactionId is printed as the invoice number. An unmatched language code
        /// yields a receipt with no lines.
        /// </summary>
        public Receipt GetActivationReceipt(ErnexReceipt monerisReceipt, ReceiptType type, string transactionId, CurrencyCode currencyCode)
        {
            Receipt receipt = new Receipt(type);
            string language = monerisReceipt.GetLanguage();

            if (language.Equals("3") || language.Equals("5") || language.Equals("7"))
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Printed unconditionally; a declined activation shows only whatever text the host
                // returned here.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Description:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // In English the balance comes from the initial balance and the amount due comes
                // from the initial amount. The French branch below uses these two values the same
                // way.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Balance: ", $"{monerisReceipt.GetInitialBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Reference#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Batch#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                // transactionId is printed exactly as the caller passed it; nothing here formats
                // or checks it.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Invoice#: ", transactionId, _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The initial amount is printed raw, not through FormatAmount, so its decimals
                // follow the host text.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Balance due: ", $"{monerisReceipt.GetInitialAmount()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Thank you, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Customer copies get the cardholder label and trigger logging; merchant copies
                // get their own label.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** CARDHOLDER COPY ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** MERCHANT COPY ***", _receiptWidth) });
                }
            }
            else if (language.Equals("4") || language.Equals("6") || language.Equals("8"))
            {
                // French activation layout, with the same line order as the English one.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Description de la carte:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Carte#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Initial balance, as in the English branch.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde de la carte: ", $"{monerisReceipt.GetInitialBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Ref#: ", monerisReceipt.GetHostReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Lot#: ", monerisReceipt.GetBatchNo(), _receiptWidth) });
                // Holds the caller's transactionId, as the English invoice line does.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Numero de Fracture#: ", transactionId, _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Initial amount printed raw, matching the English balance-due line.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde dû: ", $"{monerisReceipt.GetInitialAmount()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Merci, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Same copy-label and logging rule as the other French layouts.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE DU TITULAIRE DE LA CARTE ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE MARCHAND ***", _receiptWidth) });
                }
            }
            // Empty receipt when the language code is unmatched.
            return receipt;
        }

        /// <summary>
        /// Builds the deactivation receipt. It prints the host display text without an approval
        /// test, shows the current balance, and has a reference line but no batch line. The
        /// reference comes from GetReferenceNum, not from the host reference used by the purchase,
        /// void and activation receipts.
        /// </summary>
        public Receipt GetDeactivationReceipt(ErnexReceipt monerisReceipt, ReceiptType type, CurrencyCode currencyCode)
        {
            Receipt receipt = new Receipt(type);
            string language = monerisReceipt.GetLanguage();

            if (language.Equals("3") || language.Equals("5") || language.Equals("7"))
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Description:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Current balance, printed as the host sent it.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Balance: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                // A different accessor from the "Reference#" lines of the other receipts, so the
                // value can differ from what they print.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Reference#: ", monerisReceipt.GetReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Thank you, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Customer copies add the cardholder label and trigger logging.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** CARDHOLDER COPY ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** MERCHANT COPY ***", _receiptWidth) });
                }
            }
            else if (language.Equals("4") || language.Equals("6") || language.Equals("8"))
            {
                // French deactivation layout, with the same order as the English one.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Description de la carte:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Carte#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Current balance, raw host text.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde de la carte: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                // Same GetReferenceNum source as the English branch.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Ref#: ", monerisReceipt.GetReferenceNum(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Merci, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // French copy labels; logging only for the customer copy.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE DU TITULAIRE DE LA CARTE ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE MARCHAND ***", _receiptWidth) });
                }
            }
            // Empty receipt when the language code is unmatched.
            return receipt;
        }

        /// <summary>
        /// Builds the balance inquiry receipt. It adds the host's card status and current balance,
        /// and has neither reference nor batch lines. The display text is printed without an
        /// approval test. An unmatched language code yields a receipt with no lines.
        /// </summary>
        public Receipt GetInquiryReceipt(ErnexReceipt monerisReceipt, ReceiptType type, CurrencyCode currencyCode)
        {
            Receipt receipt = new Receipt(type);
            string language = monerisReceipt.GetLanguage();

            if (language.Equals("3") || language.Equals("5") || language.Equals("7"))
            {
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Description:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                // Card status is printed as the host sent it, with no translation in either
                // language.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Status: ", monerisReceipt.GetCardStatus(), _receiptWidth) });
                // Current balance, raw host text.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Card Balance: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // The only footer data on an inquiry is the date and time line.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Thank you, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // Customer copies add the cardholder label and trigger logging.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** CARDHOLDER COPY ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** MERCHANT COPY ***", _receiptWidth) });
                }
            }
            else if (language.Equals("4") || language.Equals("6") || language.Equals("8"))
            {
                // French inquiry layout, with the same order as the English one.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Terminal ID:", _settingsService.GetValueString(SettingType.TerminalID), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"{GetTransactionType(monerisReceipt.GetTransType())}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine(monerisReceipt.GetDisplayText(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Description de la carte:", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(GetCardDescription(monerisReceipt), "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Carte#: ", GetMaskedPan(monerisReceipt), _receiptWidth) });
                // Same raw card status as the English line.
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Statut de lacarte#: ", monerisReceipt.GetCardStatus(), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("Solde de la carte: ", $"{monerisReceipt.GetCurrentBalance()} {currencyCode.ToString()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine(ParseDate(monerisReceipt.GetTransDate()), ParseTime(monerisReceipt.GetTransTime()), _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine($"Merci, {monerisReceipt.GetCardHolderName()}", _receiptWidth) });
                receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.AlignLine("", "", _receiptWidth) });
                // French copy labels; logging only for the customer copy.
                if (type == ReceiptType.Customer)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE DU TITULAIRE DE LA CARTE ***", _receiptWidth) });
                    LogReceiptData(monerisReceipt);
                }
                if (type == ReceiptType.Merchant)
                {
                    receipt.Lines.Add(new ReceiptLine() { Line = ReceiptService.CenterLine("*** COPIE MARCHAND ***", _receiptWidth) });
                }
            }
            // Empty receipt when the language code is unmatched.
            return receipt;
        }

        /// <summary>
        /// Reads a six-digit yyMMdd host date and renders it as full month name, day without
        /// leading zero and four-digit year. The two-digit year is expanded by the invariant
        /// calendar's two-digit-year rule.
        /// </summary>
        private string ParseDate(string dateString)
        {
            string format = "yyMMdd";
            // Parsing uses the invariant culture, but the output ToString has no provider, so the
            // month name follows the current culture. ParseExact throws on any other length or
            // layout, and on null.
            return DateTime.ParseExact(dateString, format, CultureInfo.InvariantCulture).ToString("MMMM d yyyy");
        }

        /// <summary>
        /// Reads an HHmmss host time and keeps hours and minutes only. For example "093000" becomes
        /// "09:30" followed by the current culture's AM designator.
        /// </summary>
        private string ParseTime(string timeString)
        {
            string format = "HHmmss";
            // HH keeps the 24-hour value, so "143000" prints "14:30" followed by the PM
            // designator. ParseExact throws on text that is not exactly six digits in this layout.
            return DateTime.ParseExact(timeString, format, CultureInfo.InvariantCulture).ToString("HH:mm tt");
        }

        private string GetInitialAmountPrompt(ErnexReceipt monerisReceipt)
        {
            string initialAmountPrompt = "";
            foreach (string cardCode in monerisReceipt.GetCardCodes())
            {
                initialAmountPrompt = monerisReceipt.GetInitialAmountPrompt(cardCode);
            }
            return initialAmountPrompt;
        }

        private string GetInfoText(ErnexReceipt monerisReceipt)
        {
            string infoText = "";
            foreach (string cardCode in monerisReceipt.GetCardCodes())
            {
                foreach (string recordType in monerisReceipt.GetRecordType(cardCode))
                {
                    int formatCode = int.Parse(recordType.TrimStart('0'));
                    int language = int.Parse(monerisReceipt.GetLanguage());
                    if ((formatCode == 2 && IsEnglish(language)) || (formatCode == 3 && !IsEnglish(language)))
                    {
                        infoText = monerisReceipt.GetInfoPromptText(cardCode, recordType);
                        break;
                    }
                }
            }
            return infoText;
        }

        /// <summary>
        /// Picks the card description text that matches the receipt language, using record type
        /// value 2 for English codes and 3 for all others.
        /// </summary>
        private string GetCardDescription(ErnexReceipt monerisReceipt)
        {
            string cardDescription = "";
            // Every card code is scanned. A later card code with a matching record type overwrites
            // the description found for an earlier one, so the result comes from the last match,
            // or is empty when nothing matches.
            foreach (string cardCode in monerisReceipt.GetCardCodes())
            {
                foreach (string recordType in monerisReceipt.GetRecordType(cardCode))
                {
                    // Leading zeros are stripped before parsing, so "002" becomes 2. A record type
                    // made only of zeros trims to an empty string, and int.Parse throws on it.
                    int formatCode = int.Parse(recordType.TrimStart('0'));
                    // Parsed once per record type; the value is the same each time. It always
                    // parses when called from the builders, because they call it only after
                    // matching one of the listed digit codes.
                    int language = int.Parse(monerisReceipt.GetLanguage());
                    // English codes match record type 2; any non-English code, including 4, 6 and
                    // 8, matches record type 3.
                    if ((formatCode == 2 && IsEnglish(language)) || (formatCode == 3 && !IsEnglish(language)))
                    {
                        cardDescription = monerisReceipt.GetCardDescription(cardCode, recordType);
                        // break leaves only the inner loop, so the first matching record type wins
                        // within a card code while the outer loop goes on.
                        break;
                    }
                }
            }
            return cardDescription;
        }

        /// <summary>
        /// True only for 3, 5 and 7, the same codes the builders treat as English; every other
        /// integer is treated as French.
        /// </summary>
        private bool IsEnglish(int language)
        {
            switch (language)
            {
                case 3:
                case 5:
                case 7:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes the masked number of the last card code listed by the host. With no card codes, or
        /// a value of four characters or fewer, it returns an empty string.
        /// </summary>
        private string GetMaskedPan(ErnexReceipt monerisReceipt)
        {
            string pan = "";
            // Each iteration overwrites pan, so only the last card code's value survives.
            foreach (string cardCode in monerisReceipt.GetCardCodes())
            {
                pan = monerisReceipt.GetMaskedPan(cardCode);
            }
            // Guards Substring below, which would throw for a value shorter than four characters
            // and return an empty tail for exactly four.
            if (string.IsNullOrEmpty(pan) || pan.Length <= 4)
                return string.Empty;
            // Drops the first four characters and keeps the rest, so "ABCD5678" yields "5678" and
            // the result is "************5678". The tail length follows the host value, so the
            // printed number can be longer or shorter than sixteen characters.
            string code = pan.Substring(4);
            return $"************{code}";
        }

        /// <summary>
        /// Writes every receipt-level field at INFO level, then the per-card and per-record-type
        /// fields for each card code. Within this class it runs only while building a customer
        /// copy, after that copy's lines are added.
        /// </summary>
        public void LogReceiptData(ErnexReceipt monerisReceipt)
        {
            // Each field is concatenated onto its label; the values are logged as the host
            // returned them, including cardholder name and display text.
            _pluginLogger.Log(LoggingLevel.INFO, "ReceiptId = " + monerisReceipt.GetReceiptId());
            _pluginLogger.Log(LoggingLevel.INFO, "ResponseCode = " + monerisReceipt.GetResponseCode());
            _pluginLogger.Log(LoggingLevel.INFO, "HostReferenceNum = " + monerisReceipt.GetHostReferenceNum());
            _pluginLogger.Log(LoggingLevel.INFO, "TransTime = " + monerisReceipt.GetTransTime());
            _pluginLogger.Log(LoggingLevel.INFO, "TransDate = " + monerisReceipt.GetTransDate());
            _pluginLogger.Log(LoggingLevel.INFO, "TransType = " + monerisReceipt.GetTransType());
            _pluginLogger.Log(LoggingLevel.INFO, "Message = " + monerisReceipt.GetMessage());
            _pluginLogger.Log(LoggingLevel.INFO, "TransCardCode = " + monerisReceipt.GetTransCardCode());
            _pluginLogger.Log(LoggingLevel.INFO, "TransCardType = " + monerisReceipt.GetTransCardType());
            _pluginLogger.Log(LoggingLevel.INFO, "TxnNumber = " + monerisReceipt.GetTxnNumber());
            _pluginLogger.Log(LoggingLevel.INFO, "TimedOut = " + monerisReceipt.GetTimedOut());
            _pluginLogger.Log(LoggingLevel.INFO, "HostTotals = " + monerisReceipt.GetHostTotals());
            _pluginLogger.Log(LoggingLevel.INFO, "DisplayText = " + monerisReceipt.GetDisplayText());
            _pluginLogger.Log(LoggingLevel.INFO, "ReceiptText = " + monerisReceipt.GetReceiptText());
            _pluginLogger.Log(LoggingLevel.INFO, "CardHolderName = " + monerisReceipt.GetCardHolderName());
            _pluginLogger.Log(LoggingLevel.INFO, "VoucherType = " + monerisReceipt.GetVoucherType());
            _pluginLogger.Log(LoggingLevel.INFO, "VoucherText = " + monerisReceipt.GetVoucherText());
            _pluginLogger.Log(LoggingLevel.INFO, "InitialAmount = " + monerisReceipt.GetInitialAmount());
            _pluginLogger.Log(LoggingLevel.INFO, "InitialBalance = " + monerisReceipt.GetInitialBalance());
            _pluginLogger.Log(LoggingLevel.INFO, "BatchNo = " + monerisReceipt.GetBatchNo());
            _pluginLogger.Log(LoggingLevel.INFO, "CurrentBalance = " + monerisReceipt.GetCurrentBalance());
            _pluginLogger.Log(LoggingLevel.INFO, "Benefit = " + monerisReceipt.GetBenefit());
            _pluginLogger.Log(LoggingLevel.INFO, "Language = " + monerisReceipt.GetLanguage());
            _pluginLogger.Log(LoggingLevel.INFO, "Error Code = " + monerisReceipt.GetErrorCode());
            _pluginLogger.Log(LoggingLevel.INFO, "Error Message = " + monerisReceipt.GetErrorMessage());
            _pluginLogger.Log(LoggingLevel.INFO, "ActivationCharge = " + monerisReceipt.GetActivationCharge());
            _pluginLogger.Log(LoggingLevel.INFO, "RemainingBalance = " + monerisReceipt.GetRemainingBalance());
            _pluginLogger.Log(LoggingLevel.INFO, "CardStatus = " + monerisReceipt.GetCardStatus());
            _pluginLogger.Log(LoggingLevel.INFO, "StatusCode = " + monerisReceipt.GetStatusCode());
            _pluginLogger.Log(LoggingLevel.INFO, "StatusMessage = " + monerisReceipt.GetStatusMessage());
            // Card-level details are logged for every card code in the receipt, not only the one
            // whose description or masked number was printed.
            foreach (string cardCode in monerisReceipt.GetCardCodes())
            {
                _pluginLogger.Log(LoggingLevel.INFO, "cardCode = " + cardCode);
                _pluginLogger.Log(LoggingLevel.INFO, "CardCardType = " + monerisReceipt.GetCardCardType(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "CheckMod10 = " + monerisReceipt.GetCheckMod10(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "CheckLanguage = " + monerisReceipt.GetCheckLanguage(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "CVCPrompt = " + monerisReceipt.GetCVCPrompt(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "InfoPrompt = " + monerisReceipt.GetInfoPrompt(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "InitialAmountPrompt = " + monerisReceipt.GetInitialAmountPrompt(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "RefundAllowed = " + monerisReceipt.GetRefundAllowed(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "CardLengthMinimum = " + monerisReceipt.GetCardLengthMinimum(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "CardLengthMaximum = " + monerisReceipt.GetCardLengthMaximum(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "LowBIN1 = " + monerisReceipt.GetLowBIN1(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "HighBIN1 = " + monerisReceipt.GetHighBIN1(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "LowBIN2 = " + monerisReceipt.GetLowBIN2(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "HighBIN2 = " + monerisReceipt.GetHighBIN2(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "LowBIN3 = " + monerisReceipt.GetLowBIN3(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "HighBIN3 = " + monerisReceipt.GetHighBIN3(cardCode));
                _pluginLogger.Log(LoggingLevel.INFO, "LowBIN4 = " + monerisReceipt.GetLowBIN4(cardCode));
                // The trailing newline ends each card code's block, so the record-type lines that
                // follow begin on a fresh line in the log.
                _pluginLogger.Log(LoggingLevel.INFO, "HighBIN4 = " + monerisReceipt.GetHighBIN4(cardCode) + "\n");
                // The nested loop logs each record type with both its card description and its
                // info prompt text, including types the receipt builders did not select.
                foreach (string recordType in monerisReceipt.GetRecordType(cardCode))
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "recordType = " + recordType);
                    _pluginLogger.Log(LoggingLevel.INFO, "CardDescription = " + monerisReceipt.GetCardDescription(cardCode, recordType));
                    _pluginLogger.Log(LoggingLevel.INFO, "InfoPromptText = " + monerisReceipt.GetInfoPromptText(cardCode, recordType));
                }
            }
        }

        /// <summary>
        /// Maps the host's two-character transaction type code to an English name. The comparison
        /// is exact, so "0" or " 00" do not match "00".
        /// </summary>
        private string GetTransactionType(string transactionType)
        {
            switch (transactionType)
            {
                case "00":
                    return "Purchase";

                case "04":
                    return "Refund / Independent Refund";

                case "21":
                    return "Void";

                case "23":
                    return "Activation";

                case "24":
                    return "Deactivation";

                case "25":
                    return "Inquiry";

                case "60":
                    return "Batch Close";

                case "65":
                    return "Open Totals";

                case "90":
                    return "Initialization";

                // Any unlisted code, and null (which a string switch sends to default), prints
                // this fixed text instead of throwing.
                default:
                    return "Invalid transaction type";
            }
        }
    }
}
