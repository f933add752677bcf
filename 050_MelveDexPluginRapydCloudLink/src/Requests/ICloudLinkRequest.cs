// The body of a CloudLink API call (TransactionRequest, QueryOrder), as the DAL takes it.
namespace MelveDex.Plugin.RapydCloudLink.Requests
{
    /// <summary>
    /// A request the DAL serializes as the JSON body of a CloudLink call.
    /// </summary>
    internal interface ICloudLinkRequest
    {
    }
}
