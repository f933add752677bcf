// Replacement for the VIM SDK's configuration builder: only what the plugin calls.
namespace Ixdara.Vim.Api.Configuration
{
    public enum VimLogLevel { DEBUG, INFO, ERROR }

    public class VimConfig
    {
        public string LogLocation { get; private set; }
        public VimLogLevel LogLevel { get; private set; }
        public bool ConnectionBrokenDetection { get; private set; }
        public int MaxNumberOfConnectedTerminals { get; private set; }
        public int TerminalListeningPort { get; private set; }

        public class Builder
        {
            private readonly VimConfig c = new VimConfig();
            public Builder LogLocation(string value) { c.LogLocation = value; return this; }
            public Builder LogLevel(VimLogLevel value) { c.LogLevel = value; return this; }
            public Builder ConnectionBrokenDetection(bool value) { c.ConnectionBrokenDetection = value; return this; }
            public Builder MaxNumberOfConnectedTerminals(int value) { c.MaxNumberOfConnectedTerminals = value; return this; }
            public Builder TerminalListeningPort(int value) { c.TerminalListeningPort = value; return this; }
            public VimConfig Build() => c;
        }
    }
}
