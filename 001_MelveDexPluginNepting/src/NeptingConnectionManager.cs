/*
 * Wraps the Nepting library's lifecycle calls (log level, log path, initialisation and close) and
 * turns each native return code of zero or below into a logged exception. Log-setting failures
 * raise EFTException UnsupportedOperation, while Init and Close raise EAException FailedToConnect
 * or FailedToClose. Dal calls SetLogLevel, SetLogPath and Init in that order before creating
 * messages, and calls Close after the messages are released.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nepting
{
    internal class NeptingConnectionManager : INeptingConnectionManager
    {
        IPluginLogger _pluginLogger;
        INeptingSDK _neptingSDK;

        public NeptingConnectionManager(IPluginLogger pluginLogger, INeptingSDK neptingSDK)
        {
            _pluginLogger = pluginLogger;
            _neptingSDK = neptingSDK;
        }

        public void SetLogLevel(int logLevel)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Set the log level");
            int setLogLevel = _neptingSDK.SetLogLevel(logLevel);
            // Any result of 0 or below counts as failure; only positive values pass.
            if (setLogLevel <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Failed to set the log level.{logLevel.ToString()}");
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "Failed to set the log level.");
            }
        }
        public void SetLogPath(string path)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Set the log path");
            int setLogPath = _neptingSDK.SetLogPath(path);
            if (setLogPath <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Failed to set the log path.{path}");
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "Failed to set the log path.");
            }
        }

        /// <summary>
        /// Returns true or throws; false is never returned, so a caller's status flag set from this
        /// means the library initialised.
        /// </summary>
        public bool Init(string eftAddress)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Initializing the connection to reader.");
            int connect = _neptingSDK.InitNepLib(eftAddress);
            if (connect <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }
            return true;
        }

        /// <summary>
        /// A failed close throws. In Dal's finally blocks this exception propagates to the caller.
        /// </summary>
        public void Close()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Closing the connection to reader.");
            int isConnected = _neptingSDK.CloseNepLib();
            if (isConnected <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not close connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToClose, "Could not close connection with the terminal");
            }
        }

    }
}
