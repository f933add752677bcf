/*
 * One receipt line: its text with a size and a weight, where size defaults to MEDIUM, weight to
 * its enum default and text to empty. Equality and the hash use the same three values, so equal
 * lines hash alike and Receipt can compare line lists.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class ReceiptLine
    {
        public TextSize TextSize { get; set; } = TextSize.MEDIUM;
        public TextWeight TextWeight { get; set; }
        public String Line { get; set; } = String.Empty;

        public ReceiptLine()
        {
        }

        public ReceiptLine(String line)
        {
            this.Line = line;
        }

        public override string ToString ()
        {
            return $"[ReceiptLine: TextSize={this.TextSize}; TextWeight={this.TextWeight}; Line={this.Line}]";
        }

        public string PrettyPrint()
        {
            return $"[ReceiptLine: \n   TextSize={this.TextSize};    TextWeight={this.TextWeight};    Line={this.Line}]";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ReceiptLine other = obj as ReceiptLine;

            if (other == null)
            {
                return false;
            }

            // String == compares the text by ordinal value, so a difference in case or in trailing
            // spaces makes two lines unequal.
            return other.Line == this.Line && other.TextSize == this.TextSize && other.TextWeight == this.TextWeight;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                var hashCode = (Line != null ? Line.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)TextSize;
                hashCode = (hashCode * 397) ^ (int)TextWeight;
                return hashCode;
            }
        }
    }
}
