/*
 * Declares async sending of a Request and receiving of a TransactionResult, separately or
 * combined.
 */
using System.Threading.Tasks;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza;

internal interface IDal
{
    Task SendAsync(Request requestObject);
    Task<TransactionResult> ReceiveAsync();
    Task<TransactionResult> SendAndReceiveAsync(Request requestObject);
}
