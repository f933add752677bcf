/*
 * Holds a struct-version check byte, a log file size and a log path.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    internal class ST_GLOBAL_XML_DATA
    {
        public byte IsCheckStructVersion;
        public int LogFileSize;
        public string LogPath;
    }
}
