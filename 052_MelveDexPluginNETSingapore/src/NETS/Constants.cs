/*
 * Holds values shared across NETS message handling: the field separator in string and byte form, a
 * one-character filler value, and a table that maps report keys to readable labels.
 */
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.NETSingapore.NETS
{
    static class Constants
    {
        /// <summary>
        /// The string holds the single character U+001C, whose code is 28, so it must change
        /// together with SeparatorByte.
        /// </summary>
        internal static string Separator = "\u001C";
        /// <summary>
        /// Byte form of Separator for scanning raw byte buffers; 28 equals 0x1C.
        /// </summary>
        internal static byte SeparatorByte = 28;
        /// <summary>
        /// Declared as the one-character string "0".
        /// </summary>
        internal static string RFU = "0";


        /// <summary>
        /// Keys pair by their second character: N-prefixed keys label counts and G-prefixed keys
        /// label the matching amounts, so N3 and G3 both concern UnionPay purchases. A duplicate
        /// key in this initializer would throw when the class is first used.
        /// </summary>
        internal static Dictionary<string, string> ReportDictionary = new Dictionary<string, string>()
        {
            {"N1","NETS Purchase Count"},
            {"G1","NETS Purchase Amount"},
            {"N2","NETS Void Count"},
            {"G2","NETS Void Amount"},
            {"N3","UnionPay Purchase Count"},
            {"G3","UnionPay Purchase Amount"},
            {"N4","UnionPay Void Count"},
            {"G4","UnionPay Void Amount"},
            {"N5","UnionPay Refund Count"},
            {"G5","UnionPay Refund Amount"},
            {"N6","UnionPay PreAuth Count"},
            {"G6","UnionPay PreAuth Amount"},
            {"N7","UnionPay PreAuth Void Count"},
            {"G7","UnionPay PreAuth Void Amount"},
            {"N8","BCA Purchase Count"},
            {"G8","BCA Purchase Amount"},
            {"N9","BCA Void Count"},
            {"G9","BCA Void Amount"},
            {"NA","BCA PreAuth Count"},
            {"GA","BCA PreAuth Amount"},
            {"NB","NFP Count"},
            {"GB","NFP Amount"},
            {"NC","NCC Count"},
            {"GC","NCC Amount"},
            {"ND","NFP Topup Count"},
            {"GD","NFP Topup Amount"},
            {"NE","NCC Topup Count"},
            {"GE","NCC Topup Amount"},
            {"NF","Cashback Count"},
            {"GF","Cashback Amount"},
            {"NG","Cash Deposit Count"},
            {"GG","Cash Deposit Amount"},
            {"NH","NPC Topup Count"},
            {"GH","NPC Topup Amount"},
            {"NI","NPC Cash Topup Count"},
            {"GI","NPC Cash Topup Amount"},
            {"NJ","Paynow Count"},
            {"GJ","Paynow Amount"}
        };
    }
}
