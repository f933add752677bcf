/*
 * Engine exception for line item validation that carries a LineItemErrorCode with the message.
 * Constructors without a code leave it at Unknown, which is value 0.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class LineItemsException : EngineException
    {
        public LineItemErrorCode ErrorCode { get; set; } = LineItemErrorCode.Unknown;

        /// <summary>
        /// Codes run from 0 to 10 with explicit numbers, so default(LineItemErrorCode) and the
        /// property initializer both give Unknown.
        /// </summary>
        public enum LineItemErrorCode
        {
            Unknown = 0,
            NoData = 1,
            Mismatch = 2,
            InvalidCobination = 3,
            FieldRequired = 4,
            InvalidField = 5,
            Exists = 6,
            NotExists = 7,
            InvalidValue = 8,
            CannotBeNegative = 9,
            MustBeGreaterThan = 10
        }

        public LineItemsException() : base()
        {
        }

        public LineItemsException(string message) : base(message)
        {
        }

        public LineItemsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Only the two code-taking constructors replace the Unknown default with a caller-supplied
        /// code.
        /// </summary>
        public LineItemsException(
             LineItemErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public LineItemsException(LineItemErrorCode errorCode, string message, Exception innerExcpetion) : base(message, innerExcpetion)
        {
            ErrorCode = errorCode;
        }
    }
}
