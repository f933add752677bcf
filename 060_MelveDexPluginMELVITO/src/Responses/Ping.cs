/*
 * Plain holder for a ping reply's version, status, flow and pong text.
 */
namespace MelveDex.Plugin.MELVITO.Responses
{
    internal class Ping
    {
        public string version { get; set; }

        public string status { get; set; }

        public string flow { get; set; }

        public string pong { get; set; }

        public Ping()
        {
        }
    }
}
