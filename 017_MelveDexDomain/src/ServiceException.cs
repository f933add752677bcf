/*
 * Exception for service-level errors, derived from EngineException, with a ServiceErrorCode that
 * stays Unknown unless a constructor takes one.
 */
using System;

namespace MelveDex.Domain
{
    public class ServiceException : EngineException
    {
        public ServiceErrorCode ErrorCode { get; set; }

        public ServiceException() : base() { ErrorCode = ServiceErrorCode.Unknown; }
        public ServiceException(string message) : base(message) { ErrorCode = ServiceErrorCode.Unknown; }
        public ServiceException(string message, Exception inner) : base(message, inner) { ErrorCode = ServiceErrorCode.Unknown; }
        public ServiceException(ServiceErrorCode errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public ServiceException(ServiceErrorCode errorCode, string message, Exception inner) : base(message, inner) { ErrorCode = errorCode; }

        /// <summary>
        /// Nested, so it is referenced as ServiceException.ServiceErrorCode; the explicit numbers
        /// stay the same if members move, which matters wherever codes are stored or compared as
        /// integers.
        /// </summary>
        public enum ServiceErrorCode
        {
            Unknown = 0,
            UnknownEAManagementType = 1,
            PluginNotInitialized = 2,
            PluginDoesNotExist = 3,
            ParameterIsNull = 4,
            InvalidValue = 5,
            RequestUnsuccessful = 6,
            PSPTypeNotSupported = 7,
            PluginNotSelected = 8,
        }
    }
}
