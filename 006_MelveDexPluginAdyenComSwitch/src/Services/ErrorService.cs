using System;
using Adyen.Model.TerminalApi;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    internal class ErrorService : IErrorService
    {
        private readonly IBaseRequestService _baseRequestService;
        private readonly IPluginLogger _pluginLogger;

        public ErrorService(IBaseRequestService baseRequestService, IPluginLogger pluginLogger)
        {
            _baseRequestService = baseRequestService;
            _pluginLogger = pluginLogger;
        }
        /// <summary>
        /// Throws correct exception for given adyenResponse
        /// Checks for communication failure exception, logs the exception and throws with the correct error code
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="adyenResponse">Adyen response</param>
        public void HandleError(Exception e, SaleToPOIResponse adyenResponse)
        {
            // If the exception is a MelveDex.Domain.EngineException, then throw it as is
            if (e is EngineException)
            {
                // Rethrowing with "throw e" resets the stack trace to this method.
                throw e;
            }

            // When using the /status endpoint then get the subsequent result
            if (adyenResponse.MessagePayload is TransactionStatusResponse transactionStatusResponse && (object)transactionStatusResponse.RepeatedMessageResponse?.RepeatedResponseMessageBody?.MessagePayload != null)
            {
                adyenResponse.MessagePayload = transactionStatusResponse.RepeatedMessageResponse.RepeatedResponseMessageBody.MessagePayload;
            }

            var adyenResponseAsString = _baseRequestService.GetAdditionalResponseString(adyenResponse);
            // The failure kind is found by a text search of the serialized response, so any
            // response whose text contains "CommunicationFailure" is treated as a lost terminal
            // connection.
            if (adyenResponseAsString.Contains("CommunicationFailure"))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Could not connect to device\nAdyen message:{adyenResponseAsString}\nException message: {e}");

                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
            }

            _pluginLogger.Log(LoggingLevel.ERROR, $"Could not parse payment response: \nAdyen message:{adyenResponseAsString}\nException message: {e}");
            throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
        }
    }
}
