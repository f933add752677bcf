/*
 * Envelope of a query-order reply: Data holds the payload as a raw string, and ParsedData, skipped
 * by JSON, has to be filled separately from it.
 */
using Newtonsoft.Json;
using System.Text;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    internal class QueryOrder 
    {
        public string Code { get; set; }

        public string Data { get; set; }

        public string Msg { get; set; }

        public string Psn { get; set; }

        public string Sign { get; set; }

        [JsonIgnore]
        public QueryOrderData ParsedData { get; set; }

        /// <summary>
        /// Omits Psn; ParsedData is printed through QueryOrderData.ToString as a nested block, and
        /// a null ParsedData prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("QueryOrder");
            sb.AppendLine("{");
            sb.AppendLine("    Code: " + Code);
            sb.AppendLine("    Data:  " + Data);
            sb.AppendLine("    Msg: " + Msg);
            sb.AppendLine("    Sign: " + Sign);
            sb.AppendLine($"    ParsedData: {ParsedData}");
            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
