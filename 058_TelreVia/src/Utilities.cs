/*
 * Gives a string-to-string dictionary both an XML form and a JSON form. In XML, each entry is a
 * child element of extraKeys, named by its key, with its value as text. In JSON, each entry is a
 * property of one object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("extraKeys")]
public class ExtraKeys : Dictionary<string, string>, IXmlSerializable
{
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        // An empty extraKeys element has no end tag to read, so it is consumed and the dictionary
        // stays empty.
        if (reader.IsEmptyElement)
        {
            reader.Read();
            return;
        }

        reader.ReadStartElement("extraKeys");
        while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
        {
            string key = reader.Name;
            string value = reader.ReadElementContentAsString();
            // Add throws ArgumentException when an element name repeats.
            this.Add(key, value);
        }
        reader.ReadEndElement();
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        foreach (var kvp in this)
        {
            writer.WriteElementString(kvp.Key, kvp.Value);
        }
    }
}
public   class ExtraKeysDictionaryConverter : JsonConverter<ExtraKeys>
{
    public override void WriteJson(JsonWriter writer, ExtraKeys value, JsonSerializer serializer)
    {
        writer.WriteStartObject();

        foreach (var kvp in value)
        {
            writer.WritePropertyName(kvp.Key);
            serializer.Serialize(writer, kvp.Value);
        }

        writer.WriteEndObject();
    }

    public override ExtraKeys ReadJson(JsonReader reader, Type objectType, ExtraKeys existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A new dictionary is built on each call; any existing value passed in is ignored.
        var dictionary = new ExtraKeys();
        var jsonObj = Newtonsoft.Json.Linq.JObject.Load(reader);

        foreach (var property in jsonObj.Properties())
        {
            dictionary[property.Name] = property.Value.ToObject<dynamic>();
        }
        return dictionary;
    }
}
