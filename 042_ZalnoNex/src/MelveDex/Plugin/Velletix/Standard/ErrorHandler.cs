/*
 * Logs an exception, then rethrows it, swallows it or turns it into an EAException, depending on
 * its type.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using ZalnoNex;
using System;
using System.ServiceModel;

namespace MelveDex.Plugin.Velletix.Standard
{
    internal static class ErrorHandler
    {
        public static void ProcessException(Exception exception, string method, PluginLogger pluginLogger)
        {
            string log = $"Error in {method}: {exception}";
            pluginLogger.Log(LoggingLevel.ERROR, log);

            // Logging has already happened by this point, so even rethrown or swallowed exceptions
            // appear in the log.
            if (exception is EngineException) throw exception;

            // A validation fault whose detail error code is 36 returns normally, so the caller
            // carries on as if no error occurred.
            if (exception is FaultException<IntegrationRequestDataValidationError> && (exception as FaultException<IntegrationRequestDataValidationError>).Detail.ErrorCode == 36)
                return;

            if (exception is EndpointNotFoundException)
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "No connection to terminal");

            throw new EAException(EAException.EAErrorCode.Unknown, "Unexpected error occurred", exception);
        }
    }
}
