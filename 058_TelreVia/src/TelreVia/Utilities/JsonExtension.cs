/*
 * Wraps Json.NET for the SDK's messages. It serializes objects, optionally with camel-case names,
 * and reshapes the top-level body object of a serialized message. It also deserializes, wraps JSON
 * as HTTP content, and checks or patches possibly malformed JSON text. ToSerializeJson serializes
 * first, then reparses the text once for key removal and once for additions; each step works only
 * on the body property.
 */
using TelreVia.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace TelreVia.Utilities
{
    public static class JsonExtension
    {
        public static string ToSerializeJsonWithCamel<T>(this T input, JsonSerializerSettings settings = null) where T : class
        {

            // A caller-supplied settings object replaces these defaults entirely, so null-skipping
            // and camel-casing apply only when settings is null.
            return JsonConvert.SerializeObject(input, settings ?? new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            });
        }

        public static string ToSerializeJson<T>(this T input, List<string> keysToBeRemoved = null, Dictionary<string, dynamic> extraParameters = null, JsonSerializerSettings settings = null) where T : class
        {
            var json = JsonConvert.SerializeObject(input, settings ?? new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
            });
            // Removal runs before addition, so a key that appears in both ends up present with the
            // added value. Both steps need the serialized object to have a body object, because
            // the helpers index it directly.
            if (keysToBeRemoved != null && keysToBeRemoved.Count > 0)
            {
                JObject token = JObject.Parse(json);
                RemoveKeysFromBody(token, keysToBeRemoved);
                json = token.ToString(Newtonsoft.Json.Formatting.None);
            }
            if (extraParameters != null && extraParameters.Count > 0)
            {
                JObject token = JObject.Parse(json);
                AddKeysToBody(token, extraParameters);
                json = token.ToString(Newtonsoft.Json.Formatting.None);
            }

            return json;
        }

        public static T ToDeserializeJson<T>(this string input, JsonSerializerSettings settings = null)
        {
            return JsonConvert.DeserializeObject<T>(input, settings);
        }

        public static StringContent ToJsonStringContent(this string input)
        {
            return new StringContent(input, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Example: {"a":{"b":1 is invalid, with two opening and no closing braces, and comes back
        /// as {"a":{"b":1}}. Every brace character is counted, including any inside string values.
        /// Only closing braces are appended, and the result is not validated again.
        /// </summary>
        public static string EnsureJsonIsValid(string json)
        {
            json = json.Trim();
            if (JsonExtension.IsValidJson(json))
                return json;

            int openBraces = 0;
            int closeBraces = 0;
            foreach (char c in json)
            {
                if (c == '{') openBraces++;
                if (c == '}') closeBraces++;
            }

            // If there are more open braces than close braces, add a close brace
            while (openBraces > closeBraces)
            {
                json += "}";
                closeBraces++;
            }
            
            return json;
        }

        public static bool IsValidJson(this string input , bool isLogEnabled = true)
        {
            try
            {
                // Accepts any JSON token, so a bare number or a quoted string counts as valid, not
                // only objects and arrays.
                JToken.Parse(input);
                return true;
            }
            catch (JsonReaderException ex)
            {
                if (isLogEnabled)
                    ConsoleUtility.Red("Not Valid Json");
                return false;
            }
        }

        private static void RemoveKeysFromBody(JObject token, List<string> keysToBeRemoved)
        {
            // ToList takes a snapshot, so properties can be removed without changing the
            // collection being enumerated.
            foreach (var item in token["body"].Children<JProperty>().ToList())
            {
                if (keysToBeRemoved.Contains(item.Name))
                {
                    item.Remove();
                }
            }
        }
        private static void AddKeysToBody(JObject token, Dictionary<string, dynamic> keysToBeAdded)
        {
            foreach (var item in keysToBeAdded)
            {
                // The indexer overwrites an existing key of that name or adds it as a new one.
                token["body"][item.Key] = item.Value; ;
            }
        }

    }
}
