/*
 * Turns the terminal's JSON reply into a TransactionResponse or an exception.
 * ProcessTransactionResponse deserializes the text and maps status_code to a result code. On
 * success it copies the processor data into amounts, ids, card details and status enums through
 * the private mapping helpers. On an error code it logs the error message and throws an exception
 * type chosen by the code. Parse failures become UnableToProcessResponse, and other unexpected
 * failures during mapping are wrapped with the Unknown code.
 */
using GlobalPayments.PAX.Standard.COM.Model;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;
using System;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    /// <summary>
    /// Holds no state and all members are static, so calls need no setup.
    /// </summary>
    public class ResponseHandler
    {
        /// <summary>
        /// Process the response from the terminal
        /// </summary>
        /// <returns>EFTTransactionResponse</returns>
        /// <exception cref="EFTException"></exception>
        public static TransactionResponse ProcessTransactionResponse(
            string response, PluginLogger pluginLogger, BaseRequest baseRequest = null)
        {
            // Declared outside the try blocks so that both catch blocks below can read its
            // ErrorMessage.
            GPBaseResponse transactionResponse;

            // check if the response can be parsed
            try
            {
                // Any JSON error is logged and rethrown as UnableToProcessResponse, with the
                // parser's exception kept inside.
                transactionResponse = JsonConvert.DeserializeObject<GPBaseResponse>(response);
            } catch (Exception pe)
            {
                pluginLogger.Log(LoggingLevel.ERROR, pe.Message);
                throw new EFTException(
                    EFTException.EFTErrorCode.UnableToProcessResponse,
                    "Could not parse the response from the terminal", pe);
            }

            // check response status
            try
            {
                // Any status code outside the listed error set counts as success and leads to the
                // mapping below. This includes "200", "499" and a missing code.
                var resultCode = GetResultCode(transactionResponse.StatusCode);
                // Only Success builds a response. ResultCode on the result is recomputed from the
                // same code, so it is always Success when returned.
                if (resultCode.Equals(ResultCode.Success))
                {
                    // Built from the caller's request when one is given. ProcessorResponseData
                    // must be present here, because every field below dereferences it.
                    TransactionResponse transactionResponseResult;
                    // A lookup has no originating request: the reply is mapped onto an empty one.
                    {
                        // if it is successful
                        transactionResponseResult = new TransactionResponse(baseRequest ?? new BaseRequest())
                        {
                            AmountBreakdown = new AmountBreakdown
                            {
                                TotalAmount = AmountService.ParseAmount(transactionResponse.ProcessorResponseData.Amount) / 100,
                                TipAmount = AmountService.ParseAmount(transactionResponse.ProcessorResponseData.TipAmount) / 100,
                                CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(transactionResponse.ProcessorResponseData.Currency)
                            },

                            Ids = new TransactionIdentification
                            {
                                TransactionId = transactionResponse.PosTransactionId,
                                EFTTransactionId = transactionResponse.ProcessorResponseData.Identifier,
                                AdditionalId = transactionResponse.ProcessorResponseData.ReferenceId
                            },

                            CardDetails = new CardDetails()
                            {
                                CardNumber = transactionResponse.ProcessorResponseData.AccountNumber,
                                CardIssuer = transactionResponse.ProcessorResponseData.Scheme,
                                CardExpiryDate = transactionResponse.ProcessorResponseData.ExpiryMonth + "\\" + transactionResponse.ProcessorResponseData.ExpiryYear
                            },

                            EftMessage = "Status code: " + transactionResponse.StatusCode,
                            ResultCode = GetResultCode(transactionResponse.StatusCode),
                            TransactionType = GetTransactionType(transactionResponse.ProcessorResponseData.PaymentType),
                            AuthorizationStatus = GetAuthorizationStatus(transactionResponse.ProcessorResponseData.Status),
                            VerificationMethod = GetVerificationStatus(transactionResponse.ProcessorResponseData.VerificationMethod)
                        };
                    }

                    // Returned directly, so the error switch below is skipped.
                    return transactionResponseResult;
                }
                // Reached only when the code maps to Error. Every case logs and throws, so nothing
                // after the switch runs.
                switch (transactionResponse.StatusCode)
                {
                    // Each case logs ErrorMessage first, so the log holds the terminal's text even
                    // though the caller sees only the exception.
                    case "400":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, transactionResponse.ErrorMessage);
                    // A 401 is reported as a HostConnection failure and a 407 as
                    // UnexpectedResultReceived.
                    case "401":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EFTException(
                            EFTException.EFTErrorCode.HostConnection, transactionResponse.ErrorMessage);
                    case "407":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EFTException(
                            EFTException.EFTErrorCode.UnexpectedResultReceived, transactionResponse.ErrorMessage);
                    // 409 becomes ConfigurationError, 500 becomes CommunicationFailure and 503
                    // becomes DLLMissing, all thrown as EAException. The other cases throw
                    // EFTException.
                    case "409":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EAException(
                            EAException.EAErrorCode.ConfigurationError, transactionResponse.ErrorMessage);
                    case "415":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EFTException(
                            EFTException.EFTErrorCode.RequestArgumentError, transactionResponse.ErrorMessage);
                    case "500":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EAException(
                            EAException.EAErrorCode.CommunicationFailure, transactionResponse.ErrorMessage);
                    case "503":
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EAException(
                            EAException.EAErrorCode.DLLMissing, transactionResponse.ErrorMessage);
                    // Error codes with no case here, such as 404, 412 and 502, throw EFTException
                    // with Unknown and carry the terminal's message.
                    default:
                        pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, transactionResponse.ErrorMessage);
                }
            }
            catch (EngineException)
            {
                // Exceptions of type EngineException leave unchanged. This clause comes before the
                // general catch so they are not rewrapped as Unknown.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure ends here and is wrapped as Unknown with the terminal's error
                // message. Examples are a null ProcessorResponseData, or a null PaymentType,
                // Status or VerificationMethod reaching ToUpper.
                pluginLogger.Log(LoggingLevel.ERROR, transactionResponse.ErrorMessage);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, transactionResponse.ErrorMessage, ex);
            }
        }

        #region Help methods

        /// <summary>
        /// Map the status code to a result code
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns>the response's result code</returns>
        private static ResultCode GetResultCode(string statusCode)
        {
            // Anything not listed, including null, is treated as Success.
            switch (statusCode)
            {
                case "200":
                    return ResultCode.Success;
                case "400":
                    return ResultCode.Error;
                case "401":
                    return ResultCode.Error;
                case "404":
                    return ResultCode.Error;
                case "407":
                    return ResultCode.Error;
                case "409":
                    return ResultCode.Error;
                case "412":
                    return ResultCode.Error;
                case "415":
                    return ResultCode.Error;
                // 499 is mapped to Success, so a reply with this code is decoded like a 200
                // instead of being thrown.
                case "499":
                    return ResultCode.Success;
                case "500":
                    return ResultCode.Error;
                case "502":
                    return ResultCode.Error;
                case "503":
                    return ResultCode.Error;
                // A reply that lacks status_code therefore reaches the success mapping, which then
                // needs ProcessorResponseData.
                default:
                    return ResultCode.Success;
            }
        }

        /// <summary>
        /// Get transaction type based on transaction type value name
        /// </summary>
        /// <param name="type"></param>
        /// <returns>the corresponding TransactionType</returns>
        private static TransactionType GetTransactionType(string type)
        {
            // Upper-casing first makes the match case-insensitive, so "preauthorize" gives
            // PreAuth. A null type throws, and the caller wraps that as Unknown.
            switch (type.ToUpper()) {
                case "CHARGE":
                    return TransactionType.Purchase;
                case "PREAUTHORIZE":
                    return TransactionType.PreAuth;
                case "REFUND":
                    return TransactionType.Refund;
                // An unrecognised payment type yields Unknown instead of failing the whole
                // response.
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Get authorization status based on authorization value name
        /// </summary>
        /// <param name="status"></param>
        /// <returns>the corresponding AuthorizationStatus</returns>
        private static AuthorizationStatus GetAuthorizationStatus(string status)
        {
            // Three spellings of success all map to Approved. A null status throws, as in the
            // other helpers.
            switch (status.ToUpper())
            {
                case "ACCEPTED":
                    return AuthorizationStatus.Approved;
                case "APPROVED":
                    return AuthorizationStatus.Approved;
                case "SUCCESS":
                    return AuthorizationStatus.Approved;
                case "DECLINED":
                    return AuthorizationStatus.Declined;
                case "ABORTED":
                    return AuthorizationStatus.Cancelled;
                case "PENDING":
                    return AuthorizationStatus.Pending;
                // Listed explicitly, but it gives the same None as any unmatched value.
                case "UNKNOWN":
                    return AuthorizationStatus.None;
                default:
                    return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Get verification status based on verification value name
        /// </summary>
        /// <param name="method"></param>
        /// <returns>the corresponding EFTVerificationMethod</returns>
        private static EFTVerificationMethod GetVerificationStatus(string method)
        {
            // A null method throws; values not listed map to Unknown rather than None.
            switch (method.ToUpper())
            {
                // "PIN" is reported as online PIN. No value here maps to an offline PIN method.
                case "PIN":
                    return EFTVerificationMethod.OnlinePIN;
                case "SIGNATURE":
                    return EFTVerificationMethod.Signature;
                case "PINANDSIGNATURE":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "NONE":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }
    #endregion
    }
}
