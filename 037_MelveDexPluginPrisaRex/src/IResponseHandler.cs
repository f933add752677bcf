using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Responses;
using RestSharp;

namespace MelveDex.Plugin.PrisaRex
{
    /// <summary>
    /// Interface for handling responses from the PrisaRex API.
    /// </summary>
    internal interface IResponseHandler
    {
        /// <summary>
        /// Parses the response from a transaction post request.
        /// </summary>
        /// <param name="response">The response from the transaction post request.</param>
        /// <returns>A StartTransaction object containing the parsed response data.</returns>
        StartTransaction ParseTransactionPostResponse(IRestResponse response);

        /// <summary>
        /// Parses the response from a query order post request.
        /// </summary>
        /// <param name="response">The response from the query order post request.</param>
        /// <param name="logResponse">Whether to log the response or not.</param>
        /// <returns>A QueryOrder object containing the parsed response data.</returns>
        QueryOrder ParseQueryOrderPostResponse(IRestResponse response, bool logResponse = true);

        /// <summary>
        /// Parses the response from a report post request.
        /// </summary>
        /// <param name="response">The response from the report post request.</param>
        /// <returns>A Report object containing the parsed response data.</returns>
        Report ParseReportPostResponse(IRestResponse response);

        /// <summary>
        /// Processes the status of a transaction request.
        /// </summary>
        /// <param name="transactionResponse">The response from the transaction request.</param>
        /// <returns>True if the transaction request was successful, false otherwise.</returns>
        bool ProcessTransactionRequestStatus(StartTransaction transactionResponse);

        /// <summary>
        /// Processes the status of an X report request.
        /// </summary>
        /// <param name="xReportResponse">The response from the X report request.</param>
        /// <returns>True if the report request was successful, false otherwise.</returns>
        bool ProcessXReportRequestStatus(Report xReportResponse);

        /// <summary>
        /// Handles an error response from a transaction request.
        /// </summary>
        /// <param name="transactionResponse">The response from the transaction request.</param>
        /// <returns>A TransactionResponse object containing the error details.</returns>
        TransactionResponse HandleError(StartTransaction transactionResponse, global::MelveDex.Plugin.PrisaRex.Requests.StartTransaction requestBody, BaseRequest baseRequest);

        /// <summary>
        /// Processes the results of a query order request.
        /// </summary>
        /// <param name="queryResponse">The response from the query order request.</param>
        /// <param name="transType">The type of transaction being queried.</param>
        /// <param name="baseRequest">The base request object containing additional parameters.</param>
        /// <returns>A TransactionResponse object containing the processed response data.</returns>
        TransactionResponse ProcessPollResults(QueryOrder queryResponse, TransactionType transType, BaseRequest baseRequest = null);

        /// <summary>
        /// Processes the response from a report request.
        /// </summary>
        /// <param name="report">The response from the report request.</param>
        /// <param name="reportType">The type of report being requested.</param>
        /// <returns>A Receipt object containing the processed response data.</returns>
        Receipt ProcessReportResponse(Report report, string reportType);

        /// <summary>
        /// Turns a gateway status code into text; the code may be null when the gateway leaves it
        /// out.
        /// </summary>
        string ParseTransactionStatus(int? transStatus);
    }
}
