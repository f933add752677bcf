/*
 * Exposes Commands.Admin.ERASE_SHVA as EraseShva, forwarding only the session id and training
 * flag.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class EraseShva : Commands.Admin.ERASE_SHVA
    {
        public EraseShva(int SessionId = 0, bool IsTrainingMode = false) : base(SessionId, IsTrainingMode)
        {
        }
    }
}
