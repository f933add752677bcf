/*
 * Holds a data access layer given at construction and defines no operations.
 */
namespace MelveDex.Plugin.RazorPay;

using MelveDex.Domain.ExternalAccessoryManagement;

internal class EAMService
{
    private readonly IDal _dal;

    internal EAMService(IDal dal)
    {
        _dal = dal;
    }
}
