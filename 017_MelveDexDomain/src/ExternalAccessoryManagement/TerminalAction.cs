using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Types of terminal actions
    /// </summary>
    [Serializable]
    public enum TerminalAction
    {
        /// <summary>
        /// Init
        /// </summary>
        Init,
        /// <summary>
        /// Update
        /// </summary>
        Update,
        /// <summary>
        /// Sync
        /// </summary>
        Sync,
        /// <summary>
        /// Reset
        /// </summary>
        Reset,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown
    }
}
