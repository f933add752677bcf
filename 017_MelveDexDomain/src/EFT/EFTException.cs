/*
 * Defines the exceptions for EFT operations. EFTException carries an EFTErrorCode, and
 * EFTArgumentException adds the parameter that was wrong and, optionally, the value it had. Every
 * constructor leaves ErrorCode set, to Unknown when no code is passed. Because
 * EFTArgumentException derives from EFTException, a catch for it must come before a catch for
 * EFTException to be reached.
 */
using System;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// EFTErrorCode resolves here without qualification because nested types of a base class are in
    /// scope in derived classes.
    /// </summary>
    public class EFTArgumentException : EFTException
    {
        public ParamName ParamName { get; set; }
        public string ActualValue { get; set; }

        public EFTArgumentException(
            EFTErrorCode errorCode,
            ParamName paramName,
            string message) : base(message)
        {
            // The base constructor has already set Unknown, and this assignment replaces it with
            // the caller's code.
            ErrorCode = errorCode;
            ParamName = paramName;
        }

        public EFTArgumentException(
            EFTErrorCode errorCode,
            ParamName paramName,
            string message,
            Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
            ParamName = paramName;
        }

        /// <summary>
        /// With four arguments, a string in third place is taken as the actual value only when the
        /// fourth argument is also a string. If the fourth argument is an Exception, the third is
        /// the message and ActualValue stays null.
        /// </summary>
        public EFTArgumentException(
            EFTErrorCode errorCode,
            ParamName paramName,
            string actualValue,
            string message) : base(message)
        {
            ErrorCode = errorCode;
            ParamName = paramName;
            ActualValue = actualValue;
        }

        public EFTArgumentException(
            EFTErrorCode errorCode,
            ParamName paramName,
            string actualValue,
            string message,
            Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
            ParamName = paramName;
            ActualValue = actualValue;
        }
    }

    public class EFTException : EngineException
    {
        public EFTErrorCode ErrorCode { get; set; }

        public EFTException()
        {
            ErrorCode = EFTErrorCode.Unknown;
        }

        public EFTException(string message) : base(message)
        {
            ErrorCode = EFTErrorCode.Unknown;
        }

        public EFTException(string message, Exception inner) : base(message, inner)
        {
            ErrorCode = EFTErrorCode.Unknown;
        }

        public EFTException(EFTErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public EFTException(EFTErrorCode errorCode, string message, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Each member has an explicit number, so the codes do not shift if members are reordered,
        /// and Unknown = 0 is also what default(EFTErrorCode) yields.
        /// </summary>
        public enum EFTErrorCode
        {
            Unknown = 0,
            RequestArgumentError = 1,
            NoSession = 2,
            FailureToStartSession = 3,
            FailureToFinishSession = 4,
            TransactionNotFound = 5,
            UnsupportedOperation = 6,
            CorruptedDataReceived = 7,
            UnexpectedResultReceived = 8,
            NotSupported = 9,
            DataMissing = 10,
            UnexpectedDataReceived = 11,
            Timeout = 12,
            InvalidOperation = 13,
            HostConnection = 14,
            EmptyBatch = 15,
            UnableToProcessRequest = 16,
            CardError = 17,
            SessionAlreadyStarted = 18,
            UnableToProcessResponse = 19
        }
    }
}
