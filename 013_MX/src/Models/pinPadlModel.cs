/*
 * Lists pin pad models, with values grouped by tens and gaps between the groups.
 */
using MX.Models.CommandsStruct.SessionCommands;

namespace MX.Models
{
    public enum pinPadlModel
    {
        MX925 = 0,
        MX915 = 1,
        CARBON10 = 10,
        CARBON8 = 11,
        P400 = 20,
        P200 = 21,
        E285 = 30,
        UX300 = 40
    }
}
