/*
 * Free and used sizes of the map and data areas, plus hardware reference and serial strings that
 * start empty.
 */
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_MODULE_USAGE_INFO
    {
        public UInt32 MapFreeArea;
        public UInt32 MapUsedArea;
        public UInt32 DataFreeArea;
        public UInt32 DataUsedArea;
        public string szHardwareReference = "";
        public string szHardwareSerial = "" ;
    }
}
