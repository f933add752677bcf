/*
 * Wraps one MelveDex.Core.Logger so the plugin's classes share a single logging entry point,
 * passes the host's log service through to it, and exposes it via GetLogHandle for host services.
 * Two helpers format byte arrays as hex text for logging.
 */
using MelveDex.Domain;
using System;
using System.Text;

namespace MelveDex.Plugin.Redeban
{
    class PluginLogger
    {
        private readonly MelveDex.Core.Logger _logger;

        public PluginLogger()
        {
            _logger = new MelveDex.Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            _logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            _logger.Log(loggingLevel, message);
        }

        public MelveDex.Core.Logger GetLogHandle()
        {
            return _logger;
        }
        
        /// <summary>
        /// Builds a hex dump of 16 bytes per row. Each row has a zero-padded row index, a tab, each
        /// byte as two hex digits plus a space, then the bytes as characters between bars. An empty
        /// array yields an empty string.
        /// </summary>
        public string LogMessageBytesExtended(byte[] bytes)
        {     
            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < bytes.Length; i += 16) // Iterate steps of 16
            {
                var lineNumber = (i / 16).ToString().PadLeft(4, '0');
                stringBuilder.Append(lineNumber).Append("\t");
                
                var stringRepresentationHex = new StringBuilder();
                var j = i;
                for (; j < Math.Min(i + 16, bytes.Length); j++) // Take a batch of 16 bytes
                {
                    var byteRepresentation = bytes[j].ToString("X2") + " "; // Representation with two chars per byte
                    stringRepresentationHex.Append(byteRepresentation);
                }
                stringBuilder.Append(stringRepresentationHex);

                // Maintain alignment for the string representation
                if (j == bytes.Length)
                {
                    // Only the last row is padded, so that its character column lines up. For a
                    // final row of 3 bytes the length is 4 + 1 + 1 + 9 = 15, so 53 - 15 = 38
                    // spaces and a tab are added. A full 16-byte row reaches 54 and gets neither.
                    var lineTextLength = lineNumber.Length + 1 + "\t".Length + stringRepresentationHex.Length;
                    if (lineTextLength == "0000\t00 00 00 00 00 00 00 00 49 4E 53 52 00 ED 00 00 ".Length)
                    {
                        stringBuilder.Append('\t');
                    } 
                    else if (lineTextLength < "0000\t00 00 00 00 00 00 00 00 49 4E 53 52 00 ED 00 00 ".Length)
                    {
                        stringBuilder.Append(new string(' ', "0000\t00 00 00 00 00 00 00 00 49 4E 53 52 00 ED 00 00 ".Length - lineTextLength)).Append("\t");
                    }
                }

                stringBuilder.Append("|");
                var stringRepresentationAsciiChars = new StringBuilder();
                for (int j2 = i; j2 < j; j2++)
                {
                    // Bytes above 0x7F become the char with the same code; control characters and
                    // 0x7F are shown as dots.
                    char nextChar = (char)bytes[j2];
                    if (Char.IsControl(nextChar) || nextChar == '\x7F')
                    {
                        nextChar = '.';
                    }
                    stringRepresentationAsciiChars.Append(nextChar);
                }
                stringBuilder.Append(stringRepresentationAsciiChars);
                stringBuilder.Append("|\n");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Flat form: every byte as two uppercase hex digits followed by a space, including after
        /// the last byte.
        /// </summary>
        public string LogMessageBytes(byte[] bytes)
        {
            StringBuilder msg = new StringBuilder();
            foreach (byte b in bytes)
            {
                var txt = b.ToString("X2") + " ";
                msg.Append(txt);
            }
            return msg.ToString();
        }
    }
}
