/*
 * Client for a remote pay-by-face payment service that creates, polls and updates transactions
 * over HTTP. It uses the base URL and API key from MxParams and sends the key as an apiKey header.
 * All three public calls build a URL and hand it to Send, which returns the body text and reports
 * the HTTP status through an out parameter instead of throwing.
 */
namespace MX.Modules
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using CommonInfra.Database;
    using MX.Models;
    using MX.Models.PayByFace;
    public class PayByFaceClient
    {
        private MxParams mxParams = new MxParams();

        /// <summary>
        /// Transaction Number Properties
        /// </summary>
        public string PayByFaceTransactionId { get; set; }

        /// <summary>
        /// Posts the request as JSON to the /request endpoint and returns only the status. The
        /// response body is logged but not passed back, so a caller learns the outcome only from
        /// the status code.
        /// </summary>
        public HttpStatusCode CreateTransaction(PaymentTransactionRequest requestObj)
		{
			HttpStatusCode statusCode = HttpStatusCode.OK;
			string requestData = requestObj.ToJson();
			string url = this.mxParams.PayByFaceBaseUrl + "/request?paymentProvider=IXDARA";

			WebHeaderCollection headers = new WebHeaderCollection();
			headers.Add("apiKey", this.mxParams.PayByFaceApiKey);

			Gateway.log(string.Format("PayByFace Create transaction - request. Url:{0} | data:{1}", url, requestData));
			string response = this.Send(url, headers, requestData, "POST", out statusCode);
            Gateway.log(string.Format("PayByFace Create transaction - result. Status:{0} | response:{1}", statusCode, response));

			return statusCode;
        }

        public PaymentTransaction GetTransaction(string transactionNumber)
        {
            string url = string.Format("{0}/{1}?paymentProvider=IXDARA", this.mxParams.PayByFaceBaseUrl, transactionNumber);

            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("apiKey", this.mxParams.PayByFaceApiKey);

            HttpStatusCode statusCode = HttpStatusCode.OK;
            // The out status is not checked here. On failure, response holds an error message, and
            // if parsing it throws, the catch below returns a new default PaymentTransaction.
            string response = this.Send(url, headers, string.Empty, "GET", out statusCode);

            PaymentTransaction transactionResult;
            try
            {
                transactionResult = JsonFactory<PaymentTransaction>.fromJson(response);
                // Only statuses other than WaitingForIdentification are logged, so repeated polls
                // while waiting leave no log entries.
                if (transactionResult.status != PaymentTransactionStatus.WaitingForIdentification)
                    Gateway.log(string.Format("PayByFace pull result status:{0} | response:{1}", transactionResult.status, response));
            }
            catch
            {
                transactionResult = new PaymentTransaction();
            }

            return transactionResult;
        }

        public HttpStatusCode UpdateTransaction(string transactionNumber, PaymentTransactionUpdate requestObj)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            string requestData = requestObj.ToJson();
            string url = string.Format("{0}/{1}?paymentProvider=IXDARA", this.mxParams.PayByFaceBaseUrl, transactionNumber);

            WebHeaderCollection headers = new WebHeaderCollection();
            headers.Add("apiKey", this.mxParams.PayByFaceApiKey);

            Gateway.log(string.Format("PayByFace Update transaction - request. Url:{0} | data:{1}", url, requestData));
            string response = this.Send(url, headers, requestData, "POST", out statusCode);
            Gateway.log(string.Format("PayByFace Update transaction - result. Status:{0} | response:{1}", statusCode, response));

            return statusCode;
        }

        private string Send(string url, WebHeaderCollection headers, string data, string method, out HttpStatusCode statusCode)
        {
            // The status starts as OK and changes only in the catch blocks. A successful reply
            // other than 200 therefore still reports OK, with an empty body.
            statusCode = HttpStatusCode.OK;
            string response = string.Empty;
            try
            {
                var request = WebRequest.Create(url);
                request.Method = method;
                request.Headers = headers;
                // These ServicePointManager settings are process-wide, so setting them here
                // affects every later web request in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.Expect100Continue = false;

                request.ContentType = "application/json; charset=UTF-8";

                // GET calls pass an empty string, so no body or ContentLength is written. Only
                // non-empty data opens the request stream.
                if (data != null && data.Length > 0)
                {
                    var postData = Encoding.UTF8.GetBytes(data);
                    request.ContentLength = postData.Length;
                    var postDataStream = request.GetRequestStream();
                    postDataStream.Write(postData, 0, postData.Length);
                    postDataStream.Close();
                }

                WebResponse result = null;
                try
                {
                    result = request.GetResponse();
                    if (result != null && ((HttpWebResponse)result).StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream dataStream = result.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(dataStream);
                            response = reader.ReadToEnd();
                        }
                    }
                    result.Close();
                }
                catch (WebException wex)
                {
                    HttpWebResponse errorResponse = wex.Response as HttpWebResponse;
                    // A WebException from a 4xx or 5xx reply carries the server status. One with
                    // no response, such as a failed connection, maps to InternalServerError. In
                    // both cases the exception message replaces the body.
                    statusCode = errorResponse != null ? errorResponse.StatusCode : HttpStatusCode.InternalServerError;
                    response = wex.Message;
                }
                catch (Exception ex)
                {
                    statusCode = HttpStatusCode.InternalServerError;
                    response = ex.Message;
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the response is read, such as a bad URL
                // or a failed write of the body.
                statusCode = HttpStatusCode.InternalServerError;
                response = ex.Message;
            }

            return response;
        }
    }
}
