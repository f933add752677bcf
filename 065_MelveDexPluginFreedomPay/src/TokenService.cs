/*
 * Declares TokenService, an empty internal implementation of ITokenService with no members.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.FreedomPay
{
    internal class TokenService : ITokenService { }    
}
