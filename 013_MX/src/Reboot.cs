using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    /// <summary>
    /// Exposes Commands.General.REBOOT as Reboot, forwarding only the session id and training flag.
    /// </summary>
    public class Reboot : Commands.General.REBOOT
    {
        public Reboot(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
