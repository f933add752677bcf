/*
 * Exposes Commands.Admin.STATUS as Status; HealthCheck.Run sends it to read the terminal's version
 * and pairing.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Status : Commands.Admin.STATUS
    {
        public Status(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
