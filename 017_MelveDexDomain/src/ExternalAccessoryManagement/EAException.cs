/*
 * Engine exception for external accessory operations that pairs a message with one of twenty-three
 * EAErrorCode values. Constructors without a code leave ErrorCode at Unknown, which is also value
 * 0, so a default code and an explicit Unknown look the same.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Thrown when an unknown problem occur during one of the operations
    /// </summary>
    public class EAException : EngineException
    {
        public EAErrorCode ErrorCode { get; set; } = EAErrorCode.Unknown;

        /// <summary>
        /// Numbers are pinned explicitly from 0 to 22, so reordering entries in source leaves each
        /// existing value unchanged.
        /// </summary>
        public enum EAErrorCode
        {
            Unknown = 0,
            DeviceIsBusy = 1,
            UnknownEAManagementType = 2,
            ConnectionTimeout = 3,
            ConnectionInterupted = 4,
            FailedToConnect = 5,
            DevicePairingNeeded = 6,
            PairingError = 7,
            PairingCodeMismatch = 8,
            BatteryTooLow = 9,
            SessionInProgress = 10,
            ConfigurationError = 11,
            CommunicationFailure = 12,
            CouldNotParseData = 13,
            NotSupported = 14,
            MissingInformation = 15,
            CouldNotConnectWithHostThroughTerminal = 16,
            DLLMissing = 17,
            Authentication = 18,
            TerminalNotFound = 19,
            CardReaderFailure = 20,
            PrintingError = 21,
            FailedToClose = 22
        }

        public EAException() : base()
        {
        }

        public EAException(string message) : base(message)
        {
        }

        public EAException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Passes null as the inner exception explicitly, so this behaves like the message-only
        /// constructor except that the code is set.
        /// </summary>
        public EAException(
            EAErrorCode errorCode, string message) : base(message, null)
        {
            ErrorCode = errorCode;
        }

        public EAException(
            EAErrorCode errorCode, string message, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}
