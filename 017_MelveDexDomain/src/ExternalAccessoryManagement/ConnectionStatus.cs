using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Active is zero, so a default-initialized status reads as Active rather than UnInitialised.
    /// </summary>
    [Serializable]
    public enum ConnectionStatus
    {
        /// <summary>
        /// The terminal is actively being managed
        /// </summary>
        Active,
        /// <summary>
        /// The terminal is not being managed
        /// </summary>
        Inactive,
        /// <summary>
        /// The state of the terminal is undefined
        /// </summary>
        Undefined,
        /// <summary>
        /// The state of the terminal has not been initialized
        /// </summary>
        UnInitialised
    }
}
