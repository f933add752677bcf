/*
 * Writes decimal and nullable decimal values as JSON integers when they have no fractional part
 * and as decimals otherwise, and reads them back by parsing the token text with the invariant
 * culture.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace MelveDex.Plugin.PrisaRex
{
    public class DecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            decimal decimalVal = (decimal)value;

            // For example 150.00m leaves remainder 0 and is written as 150, while 150.25m is
            // written as a decimal.
            if(decimalVal % 1 == 0) //Equal to zero after decimal - no point in sending formatted amount 0000:
            {
                writer.WriteValue(decimal.ToInt32(decimalVal));
            }
            else
            {
                writer.WriteValue(decimalVal);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A missing reader or a JSON null yields 0, even when the target type is decimal?.
            if (reader == null || reader.Value == null)
            {
                return 0m;
            }

            // Parsing uses the invariant culture.
            return decimal.Parse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
