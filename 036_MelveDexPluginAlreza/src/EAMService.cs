/*
 * Keeps the IDal supplied at construction for external accessory management operations.
 */
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Alreza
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
