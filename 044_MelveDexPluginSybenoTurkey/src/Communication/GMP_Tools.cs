/*
 * Converts between strings and byte arrays. The two SetEncoding overloads decode through a .NET
 * Encoding. GetBytesFromString and GetStringFromBytes instead use their own mirrored table of
 * Turkish letters and the euro sign, with one byte per character. Arrays built from the table end
 * in a zero byte, and GetStringFromBytes stops at the first zero, so it can read back what
 * GetBytesFromString writes.
 */
using System;
using System.Security;
using System.Text;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class GMP_Tools
    {
        public static string SetEncoding(byte[] arr)
        {
            // Code page 65001 is UTF-8, so a multi-byte sequence decodes to a single character.
            Encoding myISO = Encoding.GetEncoding(65001);
            return myISO.GetString(arr);
        }

        public static string SetEncoding(byte[] arr, int index, int len)
        {
            // Decodes only len bytes starting at index, using the single-byte ISO-8859-9 code
            // page.
            Encoding myISO = Encoding.GetEncoding("iso-8859-9");
            return myISO.GetString(arr, index, len);
        }

        public static byte[] GetBytesFromString(string str)
        {
            // One extra slot holds the zero terminator, e.g. "Şa" gives [222, 97, 0].
            byte[] result = new byte[str.Length + 1];
            int j = 0;
            foreach (var letter in str)
            {
                // Listed letters get fixed byte values. Any other character goes through
                // Convert.ToByte, which throws OverflowException above 255.
                if (letter == 'Ğ') result[j] = 208;
                else if (letter == 'Ü') result[j] = 220;
                else if (letter == 'Ş') result[j] = 222;
                else if (letter == 'İ') result[j] = 221;
                else if (letter == 'Ö') result[j] = 214;
                else if (letter == 'Ç') result[j] = 199;
                else if (letter == 'I') result[j] = 73;
                else if (letter == 'ğ') result[j] = 240;
                else if (letter == 'ü') result[j] = 252;
                else if (letter == 'ş') result[j] = 254;
                else if (letter == 'i') result[j] = 105;
                else if (letter == 'ö') result[j] = 246;
                else if (letter == 'ç') result[j] = 231;
                else if (letter == 'ı') result[j] = 253;
                else if (letter == '€') result[j] = 128;
                else result[j] = Convert.ToByte(letter);
                j++;
            }
            result[j] = 0;
            return result;
        }

        public static string GetStringFromBytes(byte[] byt)
        {
            string read = "";
            // Stops at the first zero byte or at the array end, e.g. [222, 97, 0, 98] yields "Şa".
            // Unlisted bytes become the char with the same code.
            for (int i = 0; i < byt.Length && byt[i] != 0; i++)
            {
                if (byt[i] == 208) read += "Ğ";
                else if (byt[i] == 220) read += "Ü";
                else if (byt[i] == 222) read += "Ş";
                else if (byt[i] == 221) read += "İ";
                else if (byt[i] == 214) read += "Ö";
                else if (byt[i] == 199) read += "Ç";
                else if (byt[i] == 73) read += "I";
                else if (byt[i] == 240) read += "ğ";
                else if (byt[i] == 252) read += "ü";
                else if (byt[i] == 254) read += "ş";
                else if (byt[i] == 105) read += "i";
                else if (byt[i] == 246) read += "ö";
                else if (byt[i] == 231) read += "ç";
                else if (byt[i] == 253) read += "ı";
                else if (byt[i] == 128) read += "€";
                else read += Convert.ToChar(byt[i]);
            }
            return read;
        }
    }
}
