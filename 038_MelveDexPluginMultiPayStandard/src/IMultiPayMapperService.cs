namespace MelveDex.Plugin.MultiPay.Standard
{
    /// <summary>
    /// Each method expects the reply layout of its own operation. Passing a reply to the wrong
    /// method assigns fields to the wrong properties without any error.
    /// </summary>
    internal interface IMultiPayMapperService
    {
        /// <summary>
        /// Parses the response and generates a response object.
        /// </summary>
        /// <param name="cMsg">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse PurchaseMultiPayResponse(string cMsg);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse RefundMultiPayResponse(string response);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse VoidMultiPayResponse(string response);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse RePrintMultiPayResponse(string response);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse GetLastTransMultiPayResponse(string response);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse XReportMultiPayResponse(string response);

        /// <summary>
        /// Parses the response of the server and generates a response object.
        /// </summary>
        /// <param name="response">The response of the payment terminal in string format.</param>
        /// <returns>a multipay response object.</returns>
        MultiPayResponse ZReportMultiPayResponse(string response);
    }
}
