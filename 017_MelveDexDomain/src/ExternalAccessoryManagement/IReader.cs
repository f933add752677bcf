/*
 * Runs one asynchronous read described by a ReaderRequest, yielding a ReaderResponse.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public interface IReader
    {
        Task<ReaderResponse> ReadAsync(ReaderRequest readerRequest);
    }
}
