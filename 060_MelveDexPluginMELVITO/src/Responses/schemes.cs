/*
 * One per-scheme settlement line, with name, acquirer field, count and value all held as strings;
 * ToString returns its JSON form.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.MELVITO.Responses
{
    internal class schemes
    {
        public string scheme_name { get; set; }
        public string settle_by_acquirer { get; set; }
        public string total_count { get; set; }
        public string total_value { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

}
