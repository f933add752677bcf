/*
 * Lays out receipt text within a fixed character width and appends it to a Receipt as
 * ReceiptLines, echoing each line into a newline-separated log string. The alignment helpers only
 * return strings, and every line-adding method ends in the four-argument CreateLine, which creates
 * a missing receipt and line list, so callers may start from null. Text wider than the width is
 * cut into width-sized rows joined with "\n", so one ReceiptLine can hold several printed rows.
 * Two predicates decide from a TransactionResponse whether a customer or merchant copy must be
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain.EFT;

namespace MelveDex.Core
{
    public sealed class ReceiptService
    {
        /// <summary>
        /// Creates a receipt line from line of text, using default width layout
        /// </summary>
        /// <param name="line">The line of text to add</param>
        /// <param name="receipt">The receipt to add line</param>
        /// <param name="receiptLog">Additional string used for logging, in case of UI flow it has to be used, otherwise can be ignored.</param>
        /// <param name="isBold">If set to true text of this line is printed as bold/strong text</param>
        public static void CreateLine(string line, ref Receipt receipt, ref string receiptLog, bool isBold)
        {
            TextWeight textWeight = isBold ? TextWeight.BOLD : TextWeight.NORMAL;
            CreateLine(line, textWeight, ref receipt, ref receiptLog);
        }

        /// <summary>
        /// Creates a receipt line from line of text, using default width layout
        /// </summary>
        /// <param name="line">The line of text to add</param>
        /// <param name="receipt">The receipt to add line</param>
        /// <param name="receiptLog">Additional string used for logging, in case of UI flow it has to be used, otherwise can be ignored.</param>
        public static void CreateLine(string line, ref Receipt receipt, ref string receiptLog)
        {
            CreateLine(line, TextWeight.NORMAL, ref receipt, ref receiptLog);
        }

        /// <summary>
        /// Creates a receipt line from line of text, using default width layout, assuming not in UI mode
        /// </summary>
        /// <param name="line">The line of text to add</param>
        /// <param name="receipt">The receipt to add line</param>
        public static void CreateLine(string line, ref Receipt receipt)
        {
            // Callers outside the UI flow keep no log, so a local string satisfies the ref
            // parameter and what is appended to it is dropped.
            var emptyLog = "";
            CreateLine(line, TextWeight.NORMAL, ref receipt, ref emptyLog);
        }

        /// <summary>
        /// Every line-adding method in this class ends here; because receipt is passed by ref, a
        /// null receipt is replaced by a new one that the caller then holds.
        /// </summary>
        public static void CreateLine(string line, TextWeight textWeight, ref Receipt receipt, ref string receiptLog)
        {
            if (receipt == null)
            {
                receipt = new Receipt();
            }
            if (receipt.Lines == null)
            {
                receipt.Lines = new List<ReceiptLine>();
            }

            // The log grows in step with Lines, one entry per call followed by a newline.
            receiptLog += line + "\n";
            receipt.Lines.Add(new ReceiptLine
            {
                Line = line,
                TextWeight = textWeight
            });
        }

        public static Receipt AlignLineAndCreateLine(string left, string right, int receiptWidth, Receipt receipt, ref string receiptLog)
        {
            return AlignLineAndCreateLine(left, right, receiptWidth, TextWeight.NORMAL, receipt, ref receiptLog);
        }

        /// <summary>
        /// Takes the receipt by value, so when CreateLine replaces a null receipt only the returned
        /// instance carries the new lines and callers must use the return value. left and right
        /// must be non-null here because their lengths are read before AlignLine substitutes empty
        /// strings.
        /// </summary>
        public static Receipt AlignLineAndCreateLine(string left, string right, int receiptWidth, TextWeight textWeight, Receipt receipt, ref string receiptLog)
        {
            // When both parts reach the width, right is halved over two rows, the second with an
            // empty left. Example: width 20, left "Total", right of 16 characters: 21 >= 20, so
            // row one is "Total", 7 spaces and 8 characters, row two 12 spaces and the last 8; an
            // odd length puts the shorter half first.
            if (left.Length + right.Length >= receiptWidth)
            {
                var rightSplitted = right.Length / 2;
                var right1 = right.Substring(0, rightSplitted);
                var right2 = right.Substring(rightSplitted);

                CreateLine(AlignLine(left, right1, receiptWidth), textWeight, ref receipt, ref receiptLog);
                CreateLine(AlignLine(string.Empty, right2, receiptWidth), textWeight, ref receipt, ref receiptLog);
            }
            else
            {
                CreateLine(AlignLine(left, right, receiptWidth), textWeight, ref receipt, ref receiptLog);
            }

            return receipt;
        }

        /// <summary>
        /// Returns exactly receiptWidth characters when left and right fit with at least one space
        /// between them, otherwise several width-sized rows separated by "\n"; null parts count as
        /// empty.
        /// </summary>
        public static string AlignLine(string left, string right, int receiptWidth)
        {
            left = left ?? "";
            right = right ?? "";

            var line = "";
            var tab = new string(' ', 4);

            // Left + empty space + right <= receiptWidth
            if (left.Length + right.Length + 1 <= receiptWidth)
            {
                // Right is padded to fill everything after left. Example: width 20, left "Tax",
                // right "1.50": padding to 17 adds 13 spaces, total 3 + 17 = 20.
                var spaceLength = receiptWidth - left.Length;
                var rightAligned = right.PadLeft(spaceLength);

                line += left + rightAligned;
            }
            // Left = receiptWidth
            else if (left.Length == receiptWidth)
            {
                // Left fills the row alone, so right continues on the following rows, chunked to
                // the width.
                line += left + "\n";
                var split = SplitStringToSameLength(right, receiptWidth);
                line += string.Join("\n", split);
            }
            // Left + tab + right split over several lines
            else
            {
                // Left may exceed the width here; left, four spaces and right are joined and cut
                // into width-sized chunks, so a cut can fall inside either part.
                var wideLine = left + tab + right;
                var rightSplit = SplitStringToSameLength(wideLine, receiptWidth);
                line += string.Join("\n", rightSplit);
            }

            return line;
        }

        /// <summary>
        /// Chooses a layout by which parts are non-empty: a single part is wrapped when too long,
        /// otherwise placed left, right-aligned or centered; without a center the two-part
        /// AlignLine is used; all empty gives an empty string.
        /// </summary>
        public static string AlignLine(string left, string center, string right, int receiptWidth)
        {
            left = left ?? "";
            right = right ?? "";
            center = center ?? "";

            var line = "";

            if (string.IsNullOrEmpty(center) && string.IsNullOrEmpty(right))
            {
                if (left.Length > receiptWidth)
                {
                    var split = SplitStringToSameLength(left, receiptWidth);
                    line = string.Join("\n", split);
                }
                else
                {
                    line = left;
                }
            }
            else if (string.IsNullOrEmpty(left) && string.IsNullOrEmpty(center))
            {
                if (right.Length > receiptWidth)
                {
                    var split = SplitStringToSameLength(right, receiptWidth);
                    line = string.Join("\n", split);
                }
                else
                {
                    line = right.PadLeft(receiptWidth);
                }
            }
            else if (string.IsNullOrEmpty(left) && string.IsNullOrEmpty(right))
            {
                if (center.Length > receiptWidth)
                {
                    var split = SplitStringToSameLength(center, receiptWidth);
                    line = string.Join("\n", split);
                }
                else
                {
                    line = CenterLine(center, receiptWidth);
                }
            }
            else if (string.IsNullOrEmpty(center))
            {
                line = AlignLine(left, right, receiptWidth);
            }
            else
            {
                line = left;

                // Pads center so it ends where CenterLine would put it. Example: width 20, left
                // "A", center "MID", right "9": ((20 - 3) / 2 + 3) - 1 = 10, so the line is 11
                // long and right is padded to the remaining 9. Math.Max keeps PadLeft from a
                // negative width when left already runs past that point.
                var spaceLength = ((receiptWidth - center.Length) / 2 + center.Length) - line.Length;
                line += center.PadLeft(Math.Max(0, spaceLength));

                var subLine = line.Length;
                line += right.PadLeft(Math.Max(0, receiptWidth - subLine));
            }

            return line;
        }

        /// <summary>
        /// Pads only on the left, so the result may be shorter than receiptWidth and integer
        /// division leaves an odd spare space on the right. Example: width 20, "ABC": 17 / 2 + 3 =
        /// 11, giving 8 spaces plus "ABC".
        /// </summary>
        public static string CenterLine(string text, int receiptWidth)
        {
            var left = (receiptWidth - text.Length) / 2 + text.Length;
            return text.PadLeft(left);
        }

        public static bool CheckIfMandatoryToPrintCustomerReceipt(TransactionResponse response)
        {
            var isMandatory = false;

            if (!response.AuthorizationStatus.Equals(AuthorizationStatus.Approved) && !response.AuthorizationStatus.Equals(AuthorizationStatus.Pending))
            {
                // Any status other than approved or pending requires the customer copy.
                isMandatory = true;
            }
            else if (response.VerificationMethod.Equals(EFTVerificationMethod.OnlinePINAndSignature) || response.VerificationMethod.Equals(EFTVerificationMethod.Signature) || response.VerificationMethod.Equals(EFTVerificationMethod.MagneticStripeAndSignature) || response.VerificationMethod.Equals(EFTVerificationMethod.OfflinePINAndSignature))
            {
                // Approved or pending transactions still need it when the verification method
                // includes a signature.
                isMandatory = true;
            }
            else if (response.AuthorizationStatus.Equals(AuthorizationStatus.UserRejected))
            {
                isMandatory = true;
            }
            else if (response.ResultCode.Equals(ResultCode.VoiceAuthenticationNeeded))
            {
                isMandatory = true;
            }

            return isMandatory;
        }

        public static bool CheckIfMandatoryToPrintMerchantReceipt(TransactionResponse response)
        {
            var isMandatory = false;
            if (response.ResultCode.Equals(ResultCode.SignatureVerificationNeeded))
            {
                isMandatory = true;
            }
            return isMandatory;
        }

        /// <summary>
        /// Word-wraps input into lines no longer than maxLength, appending each word to the last
        /// line while it fits with a space. Example: maxLength 10, "Thank you for shopping" gives
        /// "Thank you", "for", "shopping", since 9 + 3 + 1 and 3 + 8 + 1 both exceed 10.
        /// </summary>
        public static List<ReceiptLine> SplitStringOnSpace(string input, int maxLength)
        {
            var output = new List<ReceiptLine>();
            var text = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in text)
            {
                if (item.Length > maxLength)
                {
                    // An over-long word is cut into maxLength pieces, and its last piece can still
                    // take following words.
                    for (var i = 0; i < item.Length; i += maxLength)
                    {
                        output.Add(
                            new ReceiptLine(item.Substring(i, Math.Min(maxLength, item.Length - i)))
                            );
                    }
                }
                else if (output.Count == 0 || output.Last().Line.Length + item.Length + 1 > maxLength)
                {
                    output.Add(new ReceiptLine(item));
                }
                else
                {
                    var lastLine = output[output.Count - 1];
                    lastLine.Line += " " + item;
                }
            }
            return output;
        }

        /// <summary>
        /// Cuts text into consecutive maxLength pieces with the remainder last; null gives an empty
        /// array. Example: 25 characters at 10 give 10, 10 and 5.
        /// </summary>
        private static string[] SplitStringToSameLength(string text, int maxLength)
        {
            if (text == null)
            {
                return new string[0];
            }

            var parts = text.Length <= maxLength ? 1 : text.Length / maxLength + 1;
            var splitted = new string[parts];

            var count = 0;
            while (text.Length > maxLength)
            {
                splitted[count] = text.Substring(0, maxLength);
                text = text.Substring(maxLength);
                count++;
            }

            splitted[count] = text;

            return splitted;
        }
    }
}
