// Replacement for the Json.NET copy that the BAXI control bundles under its own namespace:
// forwards to Newtonsoft.Json, which honours [DataContract]/[DataMember(Name)] as the bundled copy does.
namespace Baxi.NewtonSoft.Json
{
    public static class JsonConvert
    {
        public static string SerializeObject(object value) => Newtonsoft.Json.JsonConvert.SerializeObject(value);
    }
}
