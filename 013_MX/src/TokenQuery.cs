/*
 * Exposes Commands.Payment.TOKEN_QUERY as TokenQuery, forwarding the manual-entry and
 * restrict-token flags, the timeout and session settings unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class TokenQuery : Commands.Payment.TOKEN_QUERY
    {
        public TokenQuery(bool IsManuelEntry, bool RestrictToken, int TimeOut, int SessionId = 0, bool IsTrainingMode = false) : base(IsManuelEntry, RestrictToken, TimeOut, SessionId, IsTrainingMode)
        {
        }
    }
}
