/*
 * Cashier record whose constructor starts name as empty, not null.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_CASHIER
    {
        public UInt16 index;
        public UInt32 flags;
        public string name;
        public ST_CASHIER() { name = ""; }
    }
}
