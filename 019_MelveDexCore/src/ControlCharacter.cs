using System;
using System.Text;

namespace MelveDex.Core
{
    /// <summary>
    /// ASCII control codes used to design transaction messages
    /// </summary>
    public class ControlCharacter
    {
        public static char STX = (Char) 002; // start of text
        public static char ETX = (Char) 003; // end of text
        public static char ENQ = (Char) 005; // enquirey
        public static char ACK = (Char) 006; // acknowlegde
        public static char NAK = (Char) 21; // not acknowlegde
        public static char FS = (char) 28; // field separator
        public static char NUL = (char) 65535; // 0xFFFF, (char)-1, not the ASCII NUL 0
        
        /// <summary>
        /// Encoding.Default depends on the platform, so non-ASCII text can give different bytes and
        /// a different LRC.
        /// </summary>
        public static Char CalculateLRC(string message)
        {
            return CalculateLRC(Encoding.Default.GetBytes(message));
        }

        /// <summary>
        /// XOR of every byte except STX; for example, the bytes 0x31 and 0x32 give 0x03.
        /// </summary>
        public static char CalculateLRC(byte[] bytes)
        {
            byte lrc = 0;
            var stx = Convert.ToByte(ControlCharacter.STX);

            for (var i = 0; i < bytes.Length; i++)
            {
                // Every STX byte is skipped, wherever it appears in the message, not only a
                // leading one.
                if (!bytes[i].Equals(stx))
                    lrc ^= bytes[i];
            }

            return Convert.ToChar(lrc);
        }
    }
}
