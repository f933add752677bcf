/*
 * Turns a MessageCode value into its Description attribute text by looking up, through reflection,
 * the enum field whose name matches the value's ToString.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GarvoTo.Enum
{
    public static class MessageCodeExt
    {
        public static string GetDescription(this MessageCode val)
        {
            // A value outside the declared members, such as (MessageCode)99, has no matching
            // field, so GetField returns null and this call throws.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString())
                                                                           .GetCustomAttributes(typeof(DescriptionAttribute),
                                                                                 false);
            // A declared member without a Description attribute yields an empty string rather than
            // an exception.
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
