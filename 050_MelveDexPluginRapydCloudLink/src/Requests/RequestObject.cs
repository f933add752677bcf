/*
 * Class with no members, so serialising it yields an empty JSON object.
 */
using Newtonsoft.Json;
using RestSharp;

namespace MelveDex.Plugin.RapydCloudLink.Requests
{
    internal class RequestObject
    {
    }
}
