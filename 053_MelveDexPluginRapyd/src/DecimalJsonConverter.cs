/*
 * A write-only JSON converter for decimal, float and double. Whole values are written through
 * WriteRawValue as integer literals, and fractional values keep the default JSON number text. It
 * is passed to SerializeObject call by call, so only the payloads that ask for it are affected.
 */
using Newtonsoft.Json;
using System;

namespace MelveDex.Plugin.Rapyd
{
    /// <summary>
    /// Writes whole decimal, float and double values without a decimal part.
    /// If a value actually has decimal numbers, like n.25, that value is not affected.
    /// </summary>
    internal class DecimalJsonConverter : JsonConverter
    {
        public DecimalJsonConverter() { }

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(decimal) || objectType == typeof(float) || objectType == typeof(double));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // For example, 10.00m passes the test and is written as 10, while 10.25m falls through
            // and is written as 10.25.
            if (IsWholeValue(value))
            {
                writer.WriteRawValue(JsonConvert.ToString(Convert.ToInt64(value)));
            }
            else
            {
                writer.WriteRawValue(JsonConvert.ToString(value));
            }
        }

        private static bool IsWholeValue(object value)
        {
            // Each numeric type is unboxed to its own type and compared with its truncated value.
            // Any other type counts as not whole.
            if (value is decimal)
            {
                var d = (decimal)value;
                return (d == Math.Truncate(d));
            }
            if (value is float)
            {
                var f = (float)value;
                return (f == Math.Truncate(f));
            }
            if (value is double)
            {
                var d = (double)value;
                return (d == Math.Truncate(d));
            }
            return false;
        }
    }
}
