/*
 * Declares logging setup, Init by terminal address with a success flag, and Close.
 */
namespace MelveDex.Plugin.Nepting
{
    internal interface INeptingConnectionManager
    {
        void SetLogLevel(int logLevel);
        void SetLogPath(string path);
        bool Init(string eftAddress);
        void Close();
    }
}
