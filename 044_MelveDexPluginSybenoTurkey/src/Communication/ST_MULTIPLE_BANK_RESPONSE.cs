/*
 * Pairs a 16-bit bkmId with a 16-bit result code.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_MULTIPLE_BANK_RESPONSE
    {
        public Int16 bkmId;
        public Int16 rescode;

    }
}
