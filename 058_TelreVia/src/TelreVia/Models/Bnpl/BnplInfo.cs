/*
 * Holds bnpl data as a free-form string-keyed dictionary that round-trips through both XML and
 * JSON. The IXmlSerializable methods map each child element of bnplInfo to one entry, and
 * BnplInfoDictionaryConverter maps each JSON object property to one entry. Value types depend on
 * the source: XML reading always stores strings, while JSON reading stores whatever Json.NET
 * produces for each token.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace TelreVia.Models.Bnpl
{
    /// <summary>
    /// A data model for bnpl splitting 
    /// The body that returned in inquiry call for a bnpl payment
    /// </summary>
    [XmlRoot("bnplInfo")]
    [JsonConverter(typeof(BnplInfoDictionaryConverter))]
    public class BnplInfo : Dictionary<string, dynamic>, IXmlSerializable
    {
        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read(); // Advance the reader to the first XML element to be processed, otherwise infinite loop
                return;
            }
            reader.ReadStartElement("bnplInfo");

            // Each child element becomes one entry; reader.Name is taken before
            // ReadElementContentAsString, which consumes the element and moves to the next node,
            // so <count>3</count> is stored as the string "3". A repeated element name makes Add
            // throw ArgumentException, and a child with nested elements makes the content read
            // throw.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                string key = reader.Name;
                string value = reader.ReadElementContentAsString();
                Add(key, value);
            }

            // Consumes the closing bnplInfo tag so the outer reader resumes on the next sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes entries as sibling elements only; the surrounding bnplInfo element is written by
        /// the serializer that calls this, and a null value becomes an empty element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteElementString(pair.Key, pair.Value?.ToString());
            }
        }
    }
    /// <summary>
    /// Writes and reads BnplInfo as a flat JSON object whose property names are the dictionary
    /// keys.
    /// </summary>
    public class BnplInfoDictionaryConverter : JsonConverter<BnplInfo>
    {
        public override void WriteJson(JsonWriter writer, BnplInfo value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            foreach (var pair in value)
            {
                writer.WritePropertyName(pair.Key);
                // Each value goes through the serializer, so nested objects and arrays keep their
                // JSON shape instead of being flattened to text.
                serializer.Serialize(writer, pair.Value);
            }

            writer.WriteEndObject();
        }

        public override BnplInfo ReadJson(JsonReader reader, Type objectType, BnplInfo existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null reference rather than an empty dictionary.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var bnplInfo = new BnplInfo();
            var jsonObject = JObject.Load(reader);

            foreach (var property in jsonObject.Properties())
            {
                // ToObject<object> turns primitives into CLR values such as long, double, string
                // or bool, but leaves nested objects and arrays as JToken instances; the indexer
                // assignment overwrites rather than throwing on a repeated key.
                bnplInfo[property.Name] = property.Value.ToObject<object>();
            }

            return bnplInfo;
        }
    }
}
