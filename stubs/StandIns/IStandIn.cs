// The stand-ins' common shape: each terminal or gateway stand-in is one class implementing IStandIn,
// found by Program through reflection, so adding one is adding a file.
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public interface IStandIn
    {
        /// <summary>The name given on the command line.</summary>
        string Name { get; }

        /// <summary>The port it listens on when none is given.</summary>
        int DefaultPort { get; }

        /// <summary>Listens on 127.0.0.1:port and answers until the token is cancelled.</summary>
        Task RunAsync(int port, CancellationToken cancellationToken);
    }
}
