/*
 * Declares one asynchronous operation that shows text on a terminal screen for displayTime.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.EAM
{
    public interface IDisplayOnTerminalScreen
    {
        Task DisplayOnTerminalScreen(string text, int displayTime);
    }
}
