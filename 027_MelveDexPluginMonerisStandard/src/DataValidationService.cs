/*
 * Checks request arguments before they reach the terminal and turns terminal and service response
 * codes into domain exceptions. Every failed check first logs an ERROR through the shared plugin
 * logger. It then throws an EFTArgumentException that carries RequestArgumentError or
 * UnableToProcessRequest and the parameter it blames. The two code-mapping methods log and then
 * return an exception instead of throwing it, so the caller decides where it is thrown.
 * ValidateReponse is the success test for a parsed response receipt.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Used to validate data before it gets processed.
    /// </summary>
    internal class DataValidationService : IDataValidationService
    {
        /// <summary>
        /// Logger passed in by the owner; each validation failure and each code mapping writes one
        /// ERROR entry to it before the exception is thrown or returned.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// The logger is the only dependency, so an instance holds no other state between calls.
        /// </summary>
        internal DataValidationService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Validates the data fields in a gift card purchase request type.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="totalAmount"></param>
        public void VerifyGiftCardPurchase(string transactionId, decimal totalAmount)
        {
            // Null, empty and whitespace-only ids are all rejected. The id is checked first, so a
            // request missing both id and amount is reported as a TransactionId error.
            if (string.IsNullOrWhiteSpace(transactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "TransactionId can not be empty");
            }

            // Negative amounts fail here as well as zero: -5.00 and 0 both throw with
            // ParamName.TotalAmount, while 0.01 passes.
            if (totalAmount <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TotalAmount can not be 0");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount can not be 0");
            }
        }

        /// <summary>
        /// Validates the fields of a gift card refund request
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="referenceNumber"></param>
        /// <param name="totalAmount"></param>
        public void VerifyGiftCardRefund(string transactionId, string referenceNumber, decimal totalAmount)
        {
            if (string.IsNullOrWhiteSpace(transactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "TransactionId can not be empty");
            }

            // The reference number is reported under ParamName.AdditionalId, so the exception and
            // log name AdditionalId rather than this method's parameter.
            if (string.IsNullOrWhiteSpace(referenceNumber))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "AdditionalId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AdditionalId, "AdditionalId can not be empty");
            }

            if (totalAmount <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TotalAmount can not be 0");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount can not be 0");
            }
        }

        /// <summary>
        /// Validates the fields of a gift card void request.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="eftTransactionId"></param>
        public void VerifyGiftCardVoid(string transactionId, string eftTransactionId)
        {
            // For voids both ids are reported against the original-transaction parameters,
            // OriginalTransactionId and OriginalEFTTransactionId.
            if (string.IsNullOrWhiteSpace(transactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId, "TransactionId can not be empty");
            }

            if (string.IsNullOrWhiteSpace(eftTransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "EftTransactionId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalEFTTransactionId, "EftTransactionId can not be empty");
            }
        }

        public void VerifyRequestData(BaseRequest request)
        {
            // Only TransactionId is checked for a base request, and a blank one is reported under
            // ParamName.OriginalTransactionId.
            if (string.IsNullOrWhiteSpace(request.TransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId can not be empty");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId, "TransactionId can not be empty");
            }
        }

        public void VerifyRequestData(FinalizePreAuthRequest request)
        {
            // The null-conditional makes a missing OriginalIds object fail the same way as a
            // missing id. IsNullOrEmpty is used here, so an id made only of spaces passes this
            // check, unlike the whitespace checks above.
            if (string.IsNullOrEmpty(request.OriginalIds?.TransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    "Original TransactionId is missing from request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId,
                    "Original TransactionId can not be empty");
            }

            // Same test for the original EFTTransactionId, but the exception blames
            // ParamName.EFTTransactionId.
            if (string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    "Original EFTTransactionId is missing from request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.EFTTransactionId,
                    "Original EFTTransactionId can not be empty");
            }

            // Reached only when both original ids are present; the total must then satisfy the
            // size and precision limits checked below.
            VerifyPreAuthCompletionAmount(request.AmountBreakdown.TotalAmount, "AmountBreakdown.TotalAmount", true);
        }

        /// <summary>
        /// Enforces at most seven integer digits and at most two decimal places, throwing
        /// UnableToProcessRequest for either. Zero and negative amounts are not rejected here.
        /// </summary>
        public void VerifyPreAuthCompletionAmount(decimal amount, string paramName, bool isRequired = false)
        {
            // 9999999.99 is the largest accepted value; 10000000.00 throws.
            if (amount > 9999999.99M)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    "Amount is too big, can only be 7 digits.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.UnableToProcessRequest, ParamName.TotalAmount,
                    "Amount is too big, can only be 7 digits");
            }

            // Decimal.GetBits returns four ints, and the last one holds the sign and scale. Byte 2
            // of that flags word is the scale, the count of digits stored after the point. 12.34M
            // (scale 2) passes and 12.345M (scale 3) throws. 12.300M also throws, because trailing
            // zeros keep their scale.
            if (BitConverter.GetBytes(Decimal.GetBits(amount)[3])[2] > 2)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    "Amount has too many decimal digits, max two.");
                throw new EFTArgumentException(EFTException.EFTErrorCode.UnableToProcessRequest, ParamName.TotalAmount,
                    "Amount has too many decimal digits, max two");
            }
        }

        /// <summary>
        /// Maps a terminal transaction response code to an exception and returns it without
        /// throwing. Most codes become EFTException, but 160, 461, 903, 906 and 999 become
        /// EAException. Any unlisted code, including null, falls to the default Unknown result.
        /// </summary>
        public EngineException ThrowTransactionException(string errorCode)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Response code: " + errorCode);
            switch (errorCode)
            {
                case "101":
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                        "Invalid transaction request parameter such as Amount.");
                case "103":
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Invalid entry method.");
                case "150":
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation,
                        "Transaction not allowed.");
                case "151":
                // Two codes share one result: both report an unsupported card type as
                // InvalidOperation.
                case "613":
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation,
                        "Card Type not supported.");
                case "152":
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                        "Refund Limit exceeded: Transaction not allowed.");
                case "160":
                    return new EAException(EAException.EAErrorCode.NotSupported,
                        "Transaction Not Allowed: Re-initialization required.");
                case "190":
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation,
                        "A card swiped at the ECR and included in the ECR request had a service code of either �2xx� or �6xx�.");
                case "400":
                    return new EFTException(EFTException.EFTErrorCode.Timeout,
                        "Transaction timed out while waiting");
                case "401":
                    return new EFTException(EFTException.EFTErrorCode.Unknown,
                        "The CANCEL key was pressed in response to a cardholder prompt on the terminal.");
                case "450":
                    return new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "One or more master keys have been corrupted.");
                case "607":
                    return new EFTException(EFTException.EFTErrorCode.CardError, "EMV card removed prior to completion of the transaction.");
                case "608":
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation, "Process declined by card");
                case "461":
                    return new EAException(EAException.EAErrorCode.ConfigurationError, "Current batch needs to be closed before Code Download can be initiated.");
                case "903":
                case "906":
                    return new EAException(EAException.EAErrorCode.ConnectionTimeout,
                        "Connection to the terminal timed out.");
                case "999":
                    return new EAException(EAException.EAErrorCode.ConnectionTimeout,
                        "Client side timeout waiting for response");
                default:
                    return new EFTException(EFTException.EFTErrorCode.Unknown, $"Unexpected error occurred");
            }
        }

        /// <summary>
        /// Same pattern for codes from the validation step. The log entry puts the code before the
        /// message: code "904" with message "busy" logs "Response Code 904: busy" and returns
        /// DeviceIsBusy. The passed message does not go into the returned exception.
        /// </summary>
        public EngineException ThrowValidationException(string responseCode, string message)
        {
            string standardMessage = $"Response Code {responseCode}: {message}";
            _pluginLogger.Log(LoggingLevel.ERROR, standardMessage);
            switch (responseCode)
            {
                case "900":
                    return new EAException(EAException.EAErrorCode.Unknown,
                        $"Unexpected error occurred");
                case "901":
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                        $"Could not parse the request");
                case "902":
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, $"Invalid request value");
                // Here 903 gives FailedToConnect, while ThrowTransactionException maps 903 to
                // ConnectionTimeout, so the two methods are not interchangeable for codes they
                // share.
                case "903":
                    return new EAException(EAException.EAErrorCode.FailedToConnect,
                        $"Could not establish connection with the terminal");
                case "904":
                    return new EAException(EAException.EAErrorCode.DeviceIsBusy, $"Terminal is busy");
                case "905":
                    return new EAException(EAException.EAErrorCode.ConfigurationError,
                        $"Invalid postback URL in settings");
                case "906":
                    return new EAException(EAException.EAErrorCode.ConnectionTimeout,
                        $"Connection to the terminal timed out");
                case "907":
                    return new EAException(EAException.EAErrorCode.ConnectionInterupted,
                        $"Connection to the terminal was interrupted");
                case "908":
                    return new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, "Could not connect to cloud service");
                default:
                    return new EFTException(EFTException.EFTErrorCode.Unknown, $"Unexpected error occurred");
            }
        }

        /// <summary>
        /// Returns true only when the receipt's Error field is not exactly "true" and ResponseCode
        /// equals "001". Error "false" with code "001" passes, while code "002" fails whatever
        /// Error holds. The comparison is case-sensitive, so an Error of "True" does not fail the
        /// first test.
        /// </summary>
        public bool ValidateReponse(ValidateResponse validateResponse)
        {
            return validateResponse.Receipt.Error != "true" && validateResponse.Receipt.ResponseCode == "001";
        }
    }
}
