using MelveDex.Domain.EFT;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Object for configuration call
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Defines which configuration to execute, for example downloading parameters or offline data
        /// </summary>
        public TerminalAction terminalAction { get; set; } = TerminalAction.Unknown;

        /// <summary>
        /// Only the terminal action is printed, giving a compact log line such as "[Configuration:
        /// TerminalAction=Unknown]".
        /// </summary>
        public override string ToString()
        {
            return $"[Configuration: " +
                    $"TerminalAction={terminalAction}]";
        }
    }
}
