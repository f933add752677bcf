/*
 * Lists the transports a connection handler can report, each tagged with a display text;
 * GetDescription finds the member's field by name through reflection and returns its first
 * Description text, or an empty string if it has none.
 */
using System;
using System.ComponentModel;

namespace DrabeRel.Enum
{
    public enum ConnectionType
    {
        [Description("Serial")]
        Serial = 0,

        [Description("Bluetooth")]
        Bluetooth = 1,

        [Description("Wifi-Direct")]
        WifiDirect = 2,

        [Description("Other")]
        Other = 3
    }
    public static class ConnectionTypeExt
    {
        public static string GetDescription(this ConnectionType val)
        {
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }

}
