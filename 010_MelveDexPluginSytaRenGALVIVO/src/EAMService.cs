/*
 * Keeps the IDal that EAManagement creates; it has no other members.
 */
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
