/*
 * Exception for gift card errors, derived from EngineException, that adds an error code. Each
 * constructor mirrors a base one: the three without a code set ErrorCode to Unknown, and the two
 * with a code store it.
 */
using System;

namespace MelveDex.Domain.EFT
{
    public class GiftCardException : EngineException
    {
        public GiftCardErrorCode ErrorCode { get; set; }

        public GiftCardException () : base () 
        { 
            ErrorCode = GiftCardErrorCode.Unknown; 
        }
        
        public GiftCardException (String message) : base (message)
        { 
            ErrorCode = GiftCardErrorCode.Unknown; 
        }
        
        public GiftCardException (String message, Exception innerException) : base (message, innerException) 
        { 
            ErrorCode = GiftCardErrorCode.Unknown; 
        }
        
        public GiftCardException (GiftCardErrorCode errorCode, String message) : base (message) 
        { 
            ErrorCode = errorCode; 
        }
        
        public GiftCardException (GiftCardErrorCode errorCode, String message, Exception innerException) : base (message, innerException)
        { 
            ErrorCode = errorCode; 
        }

        /// <summary>
        /// Nested, so callers write GiftCardException.GiftCardErrorCode; the explicit values keep
        /// the numbers stable if members are reordered.
        /// </summary>
        public enum GiftCardErrorCode
        {
            Unknown = 0,
            WrongTenderType = 1,
        }
    }
}
