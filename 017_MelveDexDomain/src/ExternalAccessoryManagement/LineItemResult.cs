/*
 * Error is 0, so a default LineItemResult means Error, not Success.
 */
using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    [Serializable]
    public enum LineItemResult
    {
        Error,
        Success
    }
}
