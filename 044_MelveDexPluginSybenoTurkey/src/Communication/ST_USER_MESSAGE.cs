/*
 * A message string with a flag word and a 16-bit len; message starts empty, not null.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_USER_MESSAGE
    {
        public UInt32 flag;
        public UInt16 len;
        public string message;

        public ST_USER_MESSAGE() { message = ""; }
    }
}
