// The terminal's reply shapes that ResponseBuilder reads (missing from the first commit).
using System.Collections.Generic;

namespace MelveDex.Plugin.Velnemex.Switch.JsonResponse
{
    /// <summary>
    /// Wire field names are snake_case to match the terminal's JSON protocol exactly.
    /// </summary>
    public class JsonBaseResponse
    {
        public int version { get; set; }
        public string message_type { get; set; }
        public Dictionary<string, string> data { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A transaction reply: data holds the transaction fields, receipt the receipt fields
    /// (keys ending in _merchant or _customer).
    /// </summary>
    public class JsonTransactionResponse : JsonBaseResponse
    {
        public Dictionary<string, string> receipt { get; set; } = new Dictionary<string, string>();
    }
}
