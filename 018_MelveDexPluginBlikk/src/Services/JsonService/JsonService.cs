/*
 * Serializes request objects to JSON text with Newtonsoft.Json's default settings, so property
 * names keep their C# casing and null properties are written as nulls.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Blikk.Services.JsonService
{
    internal interface IJsonService
    {
        string GenerateJsonBody<T>(T requestObject);
    }
    
    public class JsonService: IJsonService
    {
        private readonly IPluginLogger _pluginLogger;
        
        public JsonService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        public string GenerateJsonBody<T>(T requestObject)
        {
            return JsonConvert.SerializeObject(requestObject);
        }
    }
}
