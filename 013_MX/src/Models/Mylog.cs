/*
 * Logger bound to the fixed file name MX.LOG in the given directory.
 */
namespace MX.Models
{
    public class Mylog:CommonInfra.Logging
    {
        public Mylog(string LogPath):base(LogPath, "MX.LOG")
        {
        }

    }
}
