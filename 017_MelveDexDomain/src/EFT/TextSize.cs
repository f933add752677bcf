/*
 * Four text sizes with implicit values, SMALL 0 through BIG 3.
 */
using System;

namespace MelveDex.Domain.EFT
{
    [Serializable]
    public enum TextSize
    {
        SMALL,
        MEDIUM,
        LARGE,
        BIG
    }
}
