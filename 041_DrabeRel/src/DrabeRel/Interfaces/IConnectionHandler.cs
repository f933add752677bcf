/*
 * Contract the serial and Bluetooth handlers implement: connect, disconnect, report link state and
 * name, and send one command, then await its text reply.
 */
using DrabeRel.Enum;
using System.Threading.Tasks;

namespace DrabeRel.Interfaces
{
    public interface IConnectionHandler
    {
        bool Connect();
        bool Disconnect();
        bool IsConnected();
        string CurrentConnectionName();
        ConnectionType CurrentConnectionType();
        Task<string> SendCommandAndGetResult(string command, int timeoutMilliseconds = 300000);
    }
}
