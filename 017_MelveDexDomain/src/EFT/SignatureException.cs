/*
 * Exception for signature errors, derived from EngineException, that carries a SignatureErrorCode.
 * Constructors without a code leave it as Unknown, and those that take one store it.
 */
using System;

namespace MelveDex.Domain.EFT
{
	public class SignatureException : EngineException
	{
		public SignatureErrorCode ErrorCode { get; set; }

		public SignatureException () : base ()
		{
			this.ErrorCode = SignatureErrorCode.Unknown;
		}

		public SignatureException (String message) : base (message)
		{
			this.ErrorCode = SignatureErrorCode.Unknown;
		}

		public SignatureException (String message, Exception innerException) : base (message, innerException)
		{
			this.ErrorCode = SignatureErrorCode.Unknown;
		}

		public SignatureException (SignatureErrorCode errorCode, String message) : base (message)
		{
			this.ErrorCode = errorCode;
		}

		public SignatureException (SignatureErrorCode errorCode, String message, Exception innerException) : base (message, innerException)
		{
			this.ErrorCode = errorCode;
		}

		/// <summary>
		/// Nested in the exception, so it is referenced as SignatureException.SignatureErrorCode;
		/// its values are fixed explicitly.
		/// </summary>
		public enum SignatureErrorCode
		{
			Unknown = 0,
			FailedToCaptureSignature = 1,
		}
	}
}
