// MX.Infra.Base64: the driver's own helper that no folder holds, written from its callers (display
// texts sent to the terminal): the UTF-8 bytes of a text as Base64, the same encoding Gateway reads
// back from the terminal's Base64 fields. A null text stays null (the element is then left out).
using System;
using System.Text;

namespace MX.Infra
{
    public static class Base64
    {
        public static string Encode(string text)
        {
            if (text == null)
                return null;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string base64)
        {
            if (base64 == null)
                return null;
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
