/*
 * JSON shapes for terminal messages; Newtonsoft maps keys by the property names as written, so
 * message_type stays snake_case.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.VelneMex.iPP.Standard {
    internal class PPPRequest {
        public int version { get; set; }

        public string message_type { get; set; }
    }


    internal class PPPResponse {
        public string message_type { get; set; }

        public int version { get; set; }

        public Dictionary<string, string> data { get; set; }
    }
}
