/*
 * Keeps the data-access object passed to its internal constructor in a read-only field for the
 * life of the instance.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace MelveDex.Plugin.Apex
{
    internal class EAMService
    {
        private readonly IDal _dal;
        internal EAMService(IDal dal)
        {
            this._dal = dal;
        }
    }
}
