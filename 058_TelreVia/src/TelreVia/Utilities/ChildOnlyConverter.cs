/*
 * Writes an object of TChild, or of any type derived from it, as a JSON object. The object holds
 * only the public instance properties declared directly on TChild. Properties inherited from
 * TParent or other bases are left out, and so are any added by further subclasses.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace TelreVia.Utilities
{
    public class ChildOnlyConverter<TParent, TChild> : JsonConverter
         where TChild : TParent
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(TChild).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Returning false makes Json.NET read these types with its normal logic instead of calling
        /// ReadJson.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // We're only interested in serialization, not deserialization.
            return serializer.Deserialize(reader, objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            var properties = typeof(TChild).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (var property in properties)
            {
                var propertyValue = property.GetValue(value);
                // The raw C# property name is written and null values are emitted, because this
                // loop does not use the serializer's contract for TChild.
                writer.WritePropertyName(property.Name);
                serializer.Serialize(writer, propertyValue);
            }

            writer.WriteEndObject();
        }
    }
}
