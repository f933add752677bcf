// CommonInfra.Database.JsonFactory: the in-house JSON base class that no folder holds, written from
// its callers (MX PayByFace models): an object to and from its JSON text.
using Newtonsoft.Json;

namespace CommonInfra.Database
{
    public class JsonFactory<T> where T : class
    {
        public static T fromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
