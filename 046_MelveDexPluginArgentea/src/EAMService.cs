/*
 * Keeps the IDal given at construction in a read-only field.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Argentea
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
