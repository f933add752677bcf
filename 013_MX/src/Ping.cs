/*
 * Exposes Commands.Admin.PING as Ping, forwarding only the session id and training flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Ping : Commands.Admin.PING
    {
        public Ping(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
