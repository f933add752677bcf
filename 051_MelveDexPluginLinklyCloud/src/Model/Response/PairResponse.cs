namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    /// <summary>
    /// Models the pair response coming from Linkly Cloud according to Linkly documentation: https://linkly.com.au/apidoc/REST/#pair-request.
    /// Type of variables will match that of corresponding variables in Linkly Cloud.
    /// </summary>
    public class PairResponse
    {
        /// <summary>
        /// The secret returned from pairing.
        /// </summary>
        public string Secret { get; set; }
    }
}
