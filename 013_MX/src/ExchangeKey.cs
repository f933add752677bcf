/*
 * Exposes Commands.Admin.EXCHANGE_KEYS as ExchangeKey, forwarding the KTK string and session
 * settings unchanged to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class ExchangeKey : Commands.Admin.EXCHANGE_KEYS
    {
        public ExchangeKey(string KTK, int SessionId = 0, bool IsTrainingMode = false) : base(KTK, SessionId, IsTrainingMode)
        {
        }
    }
}
