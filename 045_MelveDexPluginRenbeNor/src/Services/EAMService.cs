/*
 * Stores the data-access layer it receives from EAManagement; it has no other members, so no
 * further work is done here.
 */
using System.Net.Http;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;
using LoggingLevel = MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.RenbeNor.Services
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
