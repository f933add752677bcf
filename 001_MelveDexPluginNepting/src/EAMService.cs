/*
 * Stores the IDal passed to its constructor as its only state.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Nepting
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
