/*
 * Builds and parses the byte frames exchanged with the card terminal. Outgoing numbers are written
 * in one of three ways. Field and header digits become ASCII digits: a decimal digit plus a
 * padding digit is read as hex, so 7 with padding 3 becomes 0x37. The frame length becomes
 * two-digit BCD bytes, and field lengths become big-endian binary. Incoming bytes are read back by
 * ASCII decoding or by taking each byte's low nibble. GetResponseHeader and GetResponseFields walk
 * a received frame, while FindMessageEnd, CalculateLRC and CalculateLLL serve the framing in
 * RedebanMessage and DAL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Redeban
{
    internal static class ByteHandler
    {
        /// <summary>
        /// Writes str right-aligned into bytes[offset..offset+noOfBytes-1], starting from the
        /// string's last character. Each character is placed after the padding character and the
        /// pair is parsed as hex, so "45" in a 4-byte field with padding "3" gives 0x30 0x30 0x34
        /// 0x35. An empty padding falls back to "0", giving raw values such as 0x04 0x05.
        /// Characters that are not hex digits make byte.Parse throw.
        /// </summary>
        internal static void AddNumericStringToByteArray(string str, ref byte[] bytes, short noOfBytes, string padding, short offset)
        {
            int num = offset + noOfBytes - 1;
            if (num > bytes.Length)
            {
                num = bytes.Length;
            }

            string paddingChar = ((padding.Length < 1) ? "0" : padding.Substring(0, 1));
            for (int num2 = str.Length - 1; num2 >= 0; num2--)
            {
                char c = str[num2];
                ParseStringToByte(paddingChar + c, ref bytes[num]);
                num--;
            }

            for (; num >= offset; num--)
            {
                ParseStringToByte(paddingChar + "0", ref bytes[num]);
            }

            bytes.Reverse();
        }

        /// <summary>
        /// Copies the ASCII bytes of valueString left-aligned from index 4, just past a field's
        /// 2-byte type and 2-byte length. Text longer than length is cut off, and shorter text is
        /// padded with spaces (32).
        /// </summary>
        public static void AddASCIIStringToByteArray(string valueString, ref byte[] bytes, short length)
        {
            byte[] valueBytes = Encoding.ASCII.GetBytes(valueString);
            for (int i = 0; i < length; i++)
            {
                if (i < valueBytes.Length)
                {
                    bytes[i + 4] = valueBytes[i];
                }
                else
                {
                    bytes[i + 4] = 32;
                }
            }
        }

        /// <summary>
        /// Writes num as ASCII-style digits into bytes[offset..offset+noOfBytes-1], lowest digit
        /// last. Each byte is paddingDigit*10+digit read as hex, so 12 with padding "3" in two
        /// bytes gives 0x31 0x32. Digits that do not fit are dropped. The padding must be a decimal
        /// digit because int.Parse reads it.
        /// </summary>
        internal static void AddShortToByteArray(short num, ref byte[] bytes, short noOfBytes, string padding, short offset)
        {
            int num2 = offset + noOfBytes - 1;
            int paddingDigit;
            if (padding.Length >= 1)
            {
                padding = padding.Substring(0, 1);
                paddingDigit = int.Parse(padding);
            }
            else
            {
                paddingDigit = 0;
            }

            if (num == 0)
            {
                ParseShortToByte((short)(paddingDigit * 10), ref bytes[num2]);
            }
            else
            {
                while (num > 0)
                {
                    if (num2 < offset)
                    {
                        break;
                    }

                    ParseShortToByte((short)(num % 10 + paddingDigit * 10), ref bytes[num2]);
                    num /= 10;
                    num2--;
                }
            }

            while (num2 >= offset)
            {
                ParseShortToByte((short)(paddingDigit * 10), ref bytes[num2]);
                num2--;
            }

            bytes.Reverse();
        }

        /// <summary>
        /// Packs num as BCD, two decimal digits per byte, into bytes[0..noOfBytes-1] with the
        /// lowest pair last, so 123 in two bytes becomes 0x01 0x23. Unlike the overload above, it
        /// always starts at index 0 and fills with zero bytes.
        /// </summary>
        internal static void AddShortToByteArray(short num, ref byte[] bytes, short noOfBytes)
        {
            short num2 = (short)(noOfBytes - 1);
            if (num == 0)
            {
                bytes[0] = 0;
            }
            else
            {
                while (num > 0)
                {
                    if (num2 < 0)
                    {
                        break;
                    }

                    short num3 = (short)(num % 100);
                    num3 = short.Parse(num3.ToString(), NumberStyles.HexNumber);
                    bytes[num2] = (byte)num3;
                    num /= 100;
                    num2--;
                }
            }

            while (num2 >= 0)
            {
                bytes[num2] = 0;
                num2--;
            }

            bytes.Reverse();
        }

        /// <summary>
        /// Turns each pair of hex characters into one byte from offset on, so "000C" at offset 2
        /// writes 0x00 0x0C. An odd-length string makes Substring throw on its last pair.
        /// </summary>
        internal static void AddHexStringToByteArray(string hexString, ref byte[] bytes, int offset)
        {
            int num = offset;
            for (int i = 0; i < hexString.Length; i += 2)
            {
                bytes[num] = Convert.ToByte(hexString.Substring(i, 2), 16);
                num++;
            }
        }

        /// <summary>
        /// Reads the decimal text of num as hex, so 35 becomes 0x35.
        /// </summary>
        internal static void ParseShortToByte(short num, ref byte b)
        {
            num = short.Parse(num.ToString(), NumberStyles.HexNumber);
            b = (byte)num;
        }

        internal static void ParseStringToByte(string str, ref byte b)
        {
            b = byte.Parse(str, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Reads the first two bytes as a big-endian value through their hex text, so 0x01 0x2C
        /// gives 300. The array needs at least two bytes.
        /// </summary>
        internal static short ParseHexByteArrayToShort(byte[] bytes)
        {
            return short.Parse(BitConverter.ToString(bytes, 0, 2).Replace("-", ""), NumberStyles.HexNumber);
        }

        internal static byte[] SubByteArray(byte[] bytes, int offset, int length)
        {
            return bytes.Skip(offset).Take(length).ToArray();
        }

        /// <summary>
        /// A complete frame ends with ETX (3) followed by one LRC byte, so the second-to-last byte
        /// is the one checked.
        /// </summary>
        internal static bool FindMessageEnd(List<byte> bytes)
        {
            if (bytes.Count < 3)
            {
                return false;
            }

            if (bytes[bytes.Count - 2] != 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XOR of every byte; an empty list yields 0.
        /// </summary>
        internal static byte CalculateLRC(List<byte> bytes)
        {
            byte b = 0;
            foreach (byte b2 in bytes)
            {
                b ^= b2;
            }

            return b;
        }

        /// <summary>
        /// Prepends the count as two BCD bytes, so a 45-byte list gets 0x00 0x45 in front. When the
        /// second byte equals 2, the count is one less.
        /// </summary>
        internal static void CalculateLLL(ref List<byte> bytes)
        {
            short length = (short)bytes.Count;
            byte[] lengthBytes = new byte[2];
            if (bytes[1] == 2)
            {
                length = (short)(bytes.Count - 1);
            }

            AddShortToByteArray(length, ref lengthBytes, 2);
            bytes = lengthBytes.ToList().Concat(bytes).ToList();
        }

        /// <summary>
        /// Parses the low-nibble digits, so 0x30 0x32 gives 2. Text that is not a valid short,
        /// including the empty text from an empty array, is logged and raised as an EFTException.
        /// </summary>
        internal static short DecodeByteArrayToShort(byte[] bytes, PluginLogger logger)
        {
            if (short.TryParse(DecodeByteArrayToString(bytes), out var result))
            {
                return result;
            }

            logger.Log(LoggingLevel.ERROR, "El formato del mensaje de respuesta no es el esperado!");
            throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "El formato del mensaje de respuesta no es el esperado!");
        }

        /// <summary>
        /// Each byte's low nibble is appended as decimal text, so ASCII digits decode to
        /// themselves; nibbles 10 to 15 add two characters each.
        /// </summary>
        internal static string DecodeByteArrayToString(byte[] bytes)
        {
            string text = "";
            foreach (byte b in bytes)
            {
                text += (b & 0xF).ToString();
            }

            return text;
        }

        internal static string ConvertByteArrayToString(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes).Trim().TrimEnd('\0');
        }

        internal static int FindBytePosition(List<byte> bytes, byte b)
        {
            return bytes.FindIndex((byte x) => x == b);
        }

        /// <summary>
        /// The 17-byte header starts three bytes after STX, past the two length bytes. GetRange
        /// throws if the list is too short.
        /// </summary>
        internal static void GetResponseHeader(List<byte> bytes, short stxPosition, ref RedebanMessage message, PluginLogger logger)
        {
            Header header = new Header(bytes.GetRange(stxPosition + 3, 17).ToArray(), logger);
            message.Header = header;
        }

        /// <summary>
        /// Reads fields until the ETX byte. Each field is a separator (28), a 2-byte digit type, a
        /// 2-byte binary length and that many value bytes. Values are ASCII-decoded for types in
        /// RedebanField.textFields and nibble-decoded otherwise. byteIndex is passed by ref, so the
        /// caller gets back the position of the ETX.
        /// </summary>
        internal static void GetResponseFields(List<byte> bytes, ref RedebanMessage message, ref short byteIndex, PluginLogger logger)
        {
            while (!Find_etx(bytes[byteIndex]))
            {
                if (FindSeparator(bytes[byteIndex]))
                {
                    byteIndex++;
                    Field field = new Field();
                    field.FieldType = DecodeByteArrayToShort(SubByteArray(bytes.ToArray(), byteIndex, 2), logger);
                    byteIndex += 2;
                    field.FieldLength = ParseHexByteArrayToShort(SubByteArray(bytes.ToArray(), byteIndex, 2));
                    byteIndex += 2;
                    if (RedebanField.textFields.Any((short x) => x == field.FieldType))
                    {
                        field.ValueString = ConvertByteArrayToString(SubByteArray(bytes.ToArray(), byteIndex, field.FieldLength));
                    }
                    else
                    {
                        field.ValueString = DecodeByteArrayToString(SubByteArray(bytes.ToArray(), byteIndex, field.FieldLength));
                    }

                    byteIndex += field.FieldLength;
                    message.AddFields(field);
                }
                else
                {
                    // A byte that is neither separator nor ETX is logged and skipped one at a
                    // time.
                    logger.Log(LoggingLevel.ERROR, "El formato del mensaje de respuesta no es el esperado!");
                    byteIndex++;
                }
            }
        }

        internal static bool Find_etx(byte b)
        {
            return b == 3;
        }

        internal static bool FindSeparator(byte b)
        {
            return b == 28;
        }
    }
}
