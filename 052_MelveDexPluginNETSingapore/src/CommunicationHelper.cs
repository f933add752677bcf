/*
 * Computes the one-byte longitudinal redundancy check that frames sent to and received from the
 * terminal carry as their last byte.
 */
using System.Collections.Generic;
using MelveDex.Core;

namespace MelveDex.Plugin.NETSingapore
{
    static class CommunicationHelper
    {
        #region Calculations
        public static byte CalculateLRC(IEnumerable<byte> bytes)
        {
            byte lRCChar = 0x00;

            var stx = System.Convert.ToByte(ControlCharacter.STX);
            var firstStxEncountered = 0;
            foreach (byte b in bytes)
            {
                // Only the first STX byte met is left out; any later STX is XORed like data.
                // Example: {STX, 0x12, 0x34} gives 0x26, and empty input gives 0.
                if (!(b.Equals(stx) && firstStxEncountered == 0))
                {
                    lRCChar = (byte)(lRCChar ^ b);
                }
                else
                {
                    firstStxEncountered++;
                }
            }

            return lRCChar;
        }
        #endregion
    }
}
