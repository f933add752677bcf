/*
 * Exception for settings errors, derived from EngineException, whose ErrorCode uses
 * SettingErrorCode. The three constructors without a code set it to Unknown, and the two with a
 * code store the given value.
 */
using System;

namespace MelveDex.Domain.Settings
{
    public class SettingException : EngineException
    {
        public SettingErrorCode ErrorCode { get; set; }

        public SettingException() : base() { ErrorCode = SettingErrorCode.Unknown; }
        public SettingException(string message) : base(message) { ErrorCode = SettingErrorCode.Unknown; }
        public SettingException(string message, Exception inner) : base(message, inner) { ErrorCode = SettingErrorCode.Unknown; }
        public SettingException(SettingErrorCode errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public SettingException(SettingErrorCode errorCode, string message, Exception inner) : base(message, inner) { ErrorCode = errorCode; }
    }
}
