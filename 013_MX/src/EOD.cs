/*
 * Exposes Commands.Admin.EOD as EOD with two constructors. One selects by integer BatchId; the
 * other takes BatchDate and a string SessionId, which has no default.
 */
using MX.Models.CommandsStruct;

namespace MX
{
    public class EOD : Commands.Admin.EOD
    {
        public EOD(int BatchId, int SessionId = 0, bool IsTrainingMode = false) : base(BatchId, SessionId, IsTrainingMode)
        {
        }

        //by Date
        public EOD(string BatchDate, string SessionId, bool IsTrainingMode = false) : base(BatchDate, SessionId, IsTrainingMode)
        {
        }
    }
}
