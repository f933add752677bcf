namespace MelveDex.Plugin.Linkly.Cloud.Model.Response
{
    /// <summary>
    /// Models the Token Response coming from Linkly Cloud according to Linkly documentation: https://linkly.com.au/apidoc/REST/#pair-request.
    /// Type of variables will match that of corresponding variables in Linkly Cloud.
    /// </summary>
    public class TokenResponse
    {
        public string Token { get; set; }
        /// <summary>
        /// Kept as a string, so callers must parse it before doing any expiry arithmetic.
        /// </summary>
        public string ExpirySeconds { get; set; }
    }
}
