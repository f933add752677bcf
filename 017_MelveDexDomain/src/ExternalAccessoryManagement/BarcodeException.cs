/*
 * Engine exception for barcode operations that carries a BRErrorCode alongside the message. The
 * three standard constructors leave the code at Unknown, while two extra constructors set it.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Barcode exception, should be inherited by specific barcode exceptions
    /// </summary>
    public class BarcodeException : EngineException
    {
        public BRErrorCode ErrorCode { get; set; } = BRErrorCode.Unknown;

        public enum BRErrorCode
        {
            /// <summary>
            /// Unknown is 3 here rather than 0, so default(BRErrorCode) is Denied. The property
            /// initializer is what makes a fresh exception report Unknown.
            /// </summary>
            Denied = 0,
            PowerOnFailure = 1,
            Cancelled = 2,
            Unknown = 3
        }

        public BarcodeException() : base()
        {
        }

        public BarcodeException(string message) : base(message)
        {
        }

        public BarcodeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public BarcodeException(
             BRErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public BarcodeException(BRErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
