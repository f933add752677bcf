/*
 * Pairs a data string with an integer typeOfData for one column.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_DATABASE_COLOMN
    {
        public Int32 typeOfData;
        public string data;
    }
}
