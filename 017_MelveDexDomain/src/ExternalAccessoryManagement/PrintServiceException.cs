/*
 * Engine exception for printing failures carrying a PrintErrorCode. The parameterless and message
 * constructors keep ErrorCode at Unknown, and the two code-taking constructors overwrite it.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class PrintServiceException : EngineException
    {
        public PrintErrorCode ErrorCode { get; set; } = PrintErrorCode.Unknown;

        public enum PrintErrorCode
        {
            /// <summary>
            /// DeviceNotFound is 0, so default(PrintErrorCode) means DeviceNotFound. The property
            /// initializer is what makes an uncoded exception report Unknown, which is 5.
            /// </summary>
            DeviceNotFound = 0,
            CouldNotOpenPrinter = 1,
            CouldNotClosePrinter = 2,
            CouldNotSendText = 3,
            WrongBitmapType = 4,
            Unknown = 5
        }

        public PrintServiceException() : base()
        {
        }

        public PrintServiceException(string message) : base(message)
        {
        }

        public PrintServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public PrintServiceException(
             PrintErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public PrintServiceException(PrintErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
