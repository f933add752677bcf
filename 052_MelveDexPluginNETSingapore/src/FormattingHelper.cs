/*
 * Converts between the byte and text forms used in terminal messages: BCD length fields, hex dumps
 * for logs, fixed-width ASCII fields, twelve-digit cent amounts, and terminal timestamps turned
 * into UTC strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MelveDex.Plugin.NETSingapore
{
    static class FormattingHelper
    {
        internal static byte[] HexFormatLength(int number)
        {
            if (number > 9999)
            {
                throw new ArgumentException($"Data size too large. Data size: {number}. Max is 9999.");
            }

            // The four decimal digits are read two at a time as hex, so each byte holds two
            // decimal digits: 123 becomes "0123" and then bytes 0x01, 0x23.
            string hex = number.ToString("D4");
            const int bytesLength = 2;
            byte[] bytes = new byte[bytesLength];

            string value = hex.Substring(0, 2);
            string value2 = hex.Substring(2);
            bytes[0] = HexStringToByte(value);
            bytes[1] = HexStringToByte(value2);

            return bytes;
        }

        internal static byte HexStringToByte(string hexString)
        {
            if (Byte.TryParse(hexString, System.Globalization.NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture, out byte value))
            {
                return value;
            }

            throw new FormatException($"'{hexString}' is not a valid hexadecimal number format.");
        }

        internal static string ByteArrayToHexString(IEnumerable<byte> ba, bool addSpace)
        {

            int factor = addSpace ? 3 : 2;
            StringBuilder hex = new StringBuilder(ba.Count() * factor);
            foreach (byte b in ba)
            {
                // Digits are lower-case, and with addSpace every byte, including the last, is
                // followed by a space: {0x0A, 0xFF} gives "0a ff ".
                hex.AppendFormat("{0:x2}", b);

                if (addSpace)
                    hex.Append(" ");
            }
            return hex.ToString();
        }

        internal static string GetByteAsHexString(byte b)
        {
            byte[] singleByteArray = new byte[1] { b };
            return ByteArrayToHexString(singleByteArray, false);
        }


        internal static string GetBytesAsString(byte[] sourceArray, int startIndex, int length)
        {
            byte[] tempByteArray = GetBytes(sourceArray, startIndex, length);
            string result = Encoding.ASCII.GetString(tempByteArray);
            // NUL padding is removed before trimming, so a field padded with NULs or spaces yields
            // only its text.
            result = result.Replace("\0", string.Empty);
            result = result.Trim();
            return result;
        }

        internal static byte[] GetBytes(byte[] sourceArray, int startIndex, int length)
        {
            byte[] tempByteArray = new byte[length];
            // Array.Copy throws when startIndex plus length runs past the end of the source.
            Array.Copy(sourceArray, startIndex, tempByteArray, 0, length);
            return tempByteArray;
        }

        internal static string GetAmountString(decimal decimalAmount)
        {
            // Converts to cents. The int cast drops fractions of a cent and throws
            // OverflowException above int.MaxValue cents. Example: 12.345 gives 1234, formatted as
            // "000000001234".
            var amount = (int)(decimalAmount * 100m);
            return amount.ToString("D12");
        }

        internal static decimal StringAmountToDecimal(string amountString)
        {
            // Parses with the current culture and treats the text as cents, so "000000001234"
            // gives 12.34; unparsable text gives 0.
            if (decimal.TryParse(amountString, out decimal amount))
            {
                return amount / 100m;
            }

            return 0m;
        }

        #region Conversion
        internal static string GetDateTime(string timestamp)
        {
            try
            {
                if (string.IsNullOrEmpty(timestamp))
                {
                    var dnow = DateTime.Now;
                    dnow = dnow.ToUniversalTime();
                    return dnow.ToString(CultureInfo.InvariantCulture);
                }
                // The parsed value is taken as local time and converted to UTC. Both paths format
                // with the invariant culture, and any parse failure falls back to the current UTC
                // time.
                var date = DateTime.ParseExact(timestamp, "yyMMddHHmmss", CultureInfo.InvariantCulture);
                var toUniversalTime = date.ToUniversalTime();
                return toUniversalTime.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                return CurrentDateTime();
            }
        }

        private static string CurrentDateTime()
        {
            var dnow = DateTime.Now;
            dnow = dnow.ToUniversalTime();
            return dnow.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
