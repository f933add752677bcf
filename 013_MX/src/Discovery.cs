/*
 * Exposes Commands.Payment.DISCOVERY as Discovery. The constructor forwards the
 * discoverTransactionDetails object, with TimeOut defaulting to 60, SessionId to 0 and training
 * mode off.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class Discovery : Commands.Payment.DISCOVERY
    {
        public Discovery(discoverTransactionDetails DiscoveryTransactionDetail,  int TimeOut = 60, int SessionId = 0, bool IsTrainingMode = false) : base(DiscoveryTransactionDetail, TimeOut, SessionId, IsTrainingMode)
        {       }
    }
}
