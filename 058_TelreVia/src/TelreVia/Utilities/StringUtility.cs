/*
 * Decodes bytes as UTF-8 text, and recovers a single JSON object from text in which two objects
 * were written back to back.
 */
using System;
using System.Text;

namespace TelreVia.Utilities
{
    public static class StringUtility
    {
        public static string GetHexStringFrom(byte[] byteArray)
        {
            return Encoding.UTF8.GetString(byteArray);

        }
        public static string GetJsonFromDublicateJsonString(string json) { 
        
            var jsonString = json;
            if (jsonString.Contains("}{"))
            {
                // Example: {"a":1}{"b":2} splits into {"a":1 and "b":2}. The second piece, with {
                // restored, is valid and wins; failing that, the first piece with } restored;
                // otherwise the input is returned unchanged.
                var jsonSplissting = jsonString.Split(new string[] { "}{" },StringSplitOptions.None);
                if(jsonSplissting.Length > 1 && ("{" + jsonSplissting[1]).IsValidJson())
                {
                    jsonString = "{" + jsonSplissting[1];
                }
                else if ((jsonSplissting[0] +"}").IsValidJson())
                {
                    jsonString = jsonSplissting[0] +"}";
                }
            }
            return jsonString;
        }

    }
}
