using System;

namespace MelveDex.Domain.EFT.Token.Enums
{
    /// <summary>
    /// Contains Types of Industry Practice
    /// </summary>
    [Serializable]
    public enum InitiatorReason
    {
        /// <summary>
        /// Default
        /// </summary>
        Unknown,
        /// <summary>
        /// Unscheduled
        /// </summary>
        Unscheduled,
        /// <summary>
        /// Recurring
        /// </summary>
        Recurring,
        /// <summary>
        /// Installments
        /// </summary>
        Installments,
        /// <summary>
        /// Industry Practice
        /// </summary>
        IndustryPractice
    }
}
