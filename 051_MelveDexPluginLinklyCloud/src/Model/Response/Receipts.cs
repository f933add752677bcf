/*
 * Models one receipt in a response: its type code, its text lines, and a pre-print flag kept as a
 * string.
 */
using System;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    public class Receipts
    {
        public string Type { get; set; }
        public string[] ReceiptText { get; set; }
        public string IsPrePrint { get; set; }
    }
}
