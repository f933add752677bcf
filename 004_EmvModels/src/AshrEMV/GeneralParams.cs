/*
 * Static holder for one terminal image shared across the process; it is null until assigned.
 */
using EmvModels;
using System.Drawing;

namespace AshrEMV
{
    public static class GeneralParams
    {
        public static Image TerminalImage { get; set; }
    }
}
