/*
 * Keeps the IDal handed to its constructor in a read-only field.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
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
