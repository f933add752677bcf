/*
 * Exposes Commands.Device.SIGNATURE as Signature. One constructor takes a timeout and display
 * text, and the other adds a TransactionID. Both forward every argument unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Signature : Commands.Device.SIGNATURE
    {
        public Signature(int Timeout, string DisplayText, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, DisplayText, SessionId, IsTrainingMode)
        {
        }
        public Signature(int Timeout, string DisplayText, string TransactionID, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, DisplayText, TransactionID, SessionId, IsTrainingMode)
        {
        }

    }
}
