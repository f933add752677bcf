/*
 * Models a printable receipt as an ordered list of ReceiptLine entries plus a type, a mandatory
 * flag and untyped extra data. GetReceiptText flattens the lines into plain text for logs. Equals
 * and GetHashCode compare receipts by content, so two receipts built separately with the same
 * lines count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveDex.Domain.EFT
{
    public class Receipt
    {
        public ReceiptType ReceiptType { get; set; }
        public bool Mandatory { get; set; }
        public List<ReceiptLine> Lines { get; set; }
        public List<Object> AdditionalData { get; set; }

        /// <summary>
        /// ReceiptType is not set here and keeps its enum default; the chained constructors set it
        /// and then Mandatory.
        /// </summary>
        public Receipt()
        {
            Mandatory = false;
            Lines = new List<ReceiptLine>();
            AdditionalData = new List<object>();
        }

        public Receipt(ReceiptType receiptType) : this()
        {
            ReceiptType = receiptType;
        }

        public Receipt(ReceiptType receiptType, bool mandatory) : this(receiptType)
        {
            Mandatory = mandatory;
        }

        /// <summary>
        /// Writes each line's text on its own line and, after a bold line, adds a separate " (B)"
        /// line. For example, two lines "a" and "b" with the second bold give "a", "b", " (B)".
        /// </summary>
        public string GetReceiptText()
        {
            var sb = new StringBuilder();
            foreach(var line in this.Lines)
            {
                sb.AppendLine(line.Line);
                if(line.TextWeight == TextWeight.BOLD)
                {
                    sb.AppendLine(" (B)");
                }
            }
            return sb.ToString();
        }

        public override string ToString ()
        {
            return $"[Receipt: ReceiptType={this.ReceiptType}; Mandatory={this.Mandatory}; Lines={this.Lines.Count}; AdditionalData={this.AdditionalData?.Count}]";
        }

        public string PrettyPrint()
        {
            return $"[Receipt: \n   ReceiptType={this.ReceiptType}; \n   Mandatory={this.Mandatory}; \n   Lines={GetReceiptText()}; \n   AdditionalData={this.AdditionalData?.Count}]";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Receipt other = obj as Receipt;
            if (other == null)
            {
                return false;
            }
            
            // Lists are compared element by element in order, using ReceiptLine.Equals for lines
            // and each object's own Equals for the extra data.
            return other.Mandatory == this.Mandatory && other.ReceiptType == this.ReceiptType && this.AdditionalData.SequenceEqual(other.AdditionalData) && this.Lines.SequenceEqual(other.Lines);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the list counts, so two equal receipts with separate lists
                // hash the same.
                var hashCode = (int)this.ReceiptType;
                hashCode = (hashCode * 397) ^ Mandatory.GetHashCode();
                hashCode = (hashCode * 397) ^ (Lines != null ? Lines.Count : 0);
                hashCode = (hashCode * 397) ^ (AdditionalData != null ? AdditionalData.Count : 0);
                return hashCode;
            }
        }
    }
}
