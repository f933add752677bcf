/*
 * Framing constants and the fixed header prefix. Other files repeat most of these byte values as
 * literals, so changing one here does not reach them.
 */
namespace MelveDex.Plugin.Redeban
{
    internal static class MessageParam
    {
        internal const byte stx = 2;

        internal const byte etx = 3;

        internal const byte separator = 28;

        internal const char fill = '3';

        internal const byte akn = 6;

        internal const byte version = 49;

        internal const byte indicator = 48;

        internal const short responseCode = 0;

        internal static readonly byte[] transportationHeader = new byte[10] { 54, 48, 48, 48, 48, 48, 48, 48, 48, 48 };
    }
}
