/*
 * Keeps the data access layer supplied at construction in a read-only field for later use.
 */
using MelveDex.Domain;
using MelveDex.Domain.EAM;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.RapydCloudLink;

internal class EAMService
{
    private readonly IDAL _dal;

    public EAMService(IDAL dal)
    {
        _dal = dal;
    }
}   
