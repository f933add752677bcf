/*
 * Static arrays of label prefixes for result codes, query fields, per-bank breakdowns and top-ups,
 * each label ending in a colon and a space.
 */
using System;


namespace MelveDex.Plugin.LorneDex
{
    public static class Report
    {
        public static string[] CodeResult = new string[] { "Result Code: ", "Message: " };
        public static string[] Query = new string[] { "Ticket: ", "NumOpCO: ", "Transaction Type: ", "Number of Stores: " };
        public static string[] Breakdown = new string[] { "Bank: ", "Sales: ", "Sales Amount: ", "Refunds: ", "Refunds Amount: " };
        public static string[] TopUps = new string[] { "Top Ups: ", "Top Ups Amount: " };
    }
}
