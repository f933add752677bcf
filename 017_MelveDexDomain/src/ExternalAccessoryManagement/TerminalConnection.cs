/*
 * Plain holder of a connection's ID, PSP type and name, and an initialized flag.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class TerminalConnection
    {
        public string ID { get; set; }
        public int PSPType { get; set; }
        public bool Initialized { get; set; }
        public string PSPName { get; set; }
    }
}
