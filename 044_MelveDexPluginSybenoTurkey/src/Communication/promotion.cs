/*
 * A promotion's type byte, integer amount and ticket message, which starts empty.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class promotion
    {
        public byte type;
        public int amount;
        public string ticketMsg;
        public promotion() { ticketMsg = ""; }
    }
}
