/*
 * Request body carrying an auth token and client GUID, serialized by Newtonsoft.Json as authToken
 * and clientGuid.
 */
using System;
using Newtonsoft.Json;


namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    class Credential
    {

        [JsonProperty("authToken")] public String AuthToken { get; set; }

        [JsonProperty("clientGuid")] public String ClientGuid { get; set; }
    }
}
