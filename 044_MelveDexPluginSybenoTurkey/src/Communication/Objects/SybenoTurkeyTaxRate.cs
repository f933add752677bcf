/*
 * Pairs a department's tax index with the rate found at that index.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication.Objects
{
    class SybenoTurkeyTaxRate
    {
        public Int32 Index { get; set; }
        public Int32 Rate { get; set; }
    }
}
