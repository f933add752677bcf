/*
 * Stores the shared IDal that EAManagement creates and passes in.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Stripe
{
    internal class EAMService
    {
        private readonly IDal _dal;

        internal EAMService(IDal dal)
        {
            _dal = dal;
        }
    }
}
