/*
 * Two text weights; NORMAL is 0 and so is the default.
 */
using System;

namespace MelveDex.Domain.EFT
{
    [Serializable]
    public enum TextWeight
    {
        NORMAL,
        BOLD
    }
}
