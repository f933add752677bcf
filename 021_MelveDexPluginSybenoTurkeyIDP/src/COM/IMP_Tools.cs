/*
 * Converts between .NET strings and the single-byte, zero-terminated buffers passed to the native
 * library. Fifteen characters, the Turkish letters plus the euro sign, get fixed byte values from
 * a table written out in both directions. Every other character is stored as its own code, which
 * must fit in one byte. DAL uses GetBytesFromString to send its JSON interface settings.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    internal class IMP_Tools
    {
        public static byte[] GetBytesFromString(string str)
        {
            // One extra byte for the terminating zero: "Şu" has length 2 and yields {222, 117, 0}.
            // A null string throws at str.Length.
            byte[] arrayOfBytes = new byte[str.Length + 1];
            int arrayIndex = 0;

            foreach (char c in str)
            {
                if (c == 'Ğ')
                {
                    arrayOfBytes[arrayIndex] = 208;
                }
                else if (c == 'Ü')
                {
                    arrayOfBytes[arrayIndex] = 220;
                }
                else if (c == 'Ş')
                {
                    arrayOfBytes[arrayIndex] = 222;
                }
                else if (c == 'İ')
                {
                    arrayOfBytes[arrayIndex] = 221;
                }
                else if (c == 'Ö')
                {
                    arrayOfBytes[arrayIndex] = 214;
                }
                else if (c == 'Ç')
                {
                    arrayOfBytes[arrayIndex] = 199;
                }
                else if (c == 'I')
                {
                    arrayOfBytes[arrayIndex] = 73;
                }
                else if (c == 'ğ')
                {
                    arrayOfBytes[arrayIndex] = 240;
                }
                else if (c == 'ü')
                {
                    arrayOfBytes[arrayIndex] = 252;
                }
                else if (c == 'ş')
                {
                    arrayOfBytes[arrayIndex] = 254;
                }
                else if (c == 'i')
                {
                    arrayOfBytes[arrayIndex] = 105;
                }
                else if (c == 'ö')
                {
                    arrayOfBytes[arrayIndex] = 246;
                }
                else if (c == 'ç')
                {
                    arrayOfBytes[arrayIndex] = 231;
                }
                else if (c == 'ı')
                {
                    arrayOfBytes[arrayIndex] = 253;
                }
                else if (c == '€')
                {
                    arrayOfBytes[arrayIndex] = 128;
                }
                else
                {
                    // Convert.ToByte throws OverflowException for any remaining character above
                    // 255, so such text cannot be converted.
                    arrayOfBytes[arrayIndex] = Convert.ToByte(c);
                }
                arrayIndex++;
            }
            // After the loop arrayIndex equals str.Length, the last slot, so the terminator lands
            // at the very end; an empty string gives {0}.
            arrayOfBytes[arrayIndex] = 0;

            return arrayOfBytes;
        }

        /// <summary>
        /// Reads up to the first zero byte or the end of the array, whichever comes first. {222,
        /// 117, 0, 65} gives "Şu" and the trailing 65 is ignored; an empty array or a leading zero
        /// gives "".
        /// </summary>
        public static string GetStringFromBytes(byte[] byt)
        {
            string result = "";

            for (int i = 0; i < byt.Length && byt[i] != 0; i++)
            {
                // Same table as GetBytesFromString, in reverse.
                if (byt[i] == 208)
                {
                    result += "Ğ";
                }
                else if (byt[i] == 220)
                {
                    result += "Ü";
                }
                else if (byt[i] == 222)
                {
                    result += "Ş";
                }
                else if (byt[i] == 221)
                {
                    result += "İ";
                }
                else if (byt[i] == 214)
                {
                    result += "Ö";
                }
                else if (byt[i] == 199)
                {
                    result += "Ç";
                }
                else if (byt[i] == 73)
                {
                    result += "I";
                }
                else if (byt[i] == 240)
                {
                    result += "ğ";
                }
                else if (byt[i] == 252)
                {
                    result += "ü";
                }
                else if (byt[i] == 254)
                {
                    result += "ş";
                }
                else if (byt[i] == 105)
                {
                    result += "i";
                }
                else if (byt[i] == 246)
                {
                    result += "ö";
                }
                else if (byt[i] == 231)
                {
                    result += "ç";
                }
                else if (byt[i] == 253)
                {
                    result += "ı";
                }
                else if (byt[i] == 128)
                {
                    result += "€";
                }
                else
                {
                    // Unmapped bytes become the char with the same code, so byte 65 turns into
                    // 'A'.
                    result += ((char)byt[i]).ToString();
                }
            }
            return result;
        }
    }
}
