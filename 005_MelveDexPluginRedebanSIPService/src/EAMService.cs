/*
 * Holds the IDal that EAManagement shares with every EFT it creates.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Core;

    internal class EAMService
    {
        private readonly IDal _dal;

        internal EAMService(IDal dal)
        {
            this._dal = dal;
        }
    }
}
