using System.IO.Ports;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// Data Access Layer class that communicates to the terminal through serial port
    /// </summary>
    partial class SerialDAL : IDAL
    {
        #region Member Variables
        /// <summary>
        /// The ISettingService instance being used.
        /// </summary>
        ISettingsService _settingsService;

        /// <summary>
        /// The <see cref="System.IO.Ports.SerialPort"/> instance being used to created to communicate with the terminal.
        /// </summary>
        SerialPort _serialPort;

        /// <summary>
        /// The instance of <see cref="PluginLogger"/> to be used for logging.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// The ACK control character as a message.
        /// </summary>
        byte[] ACK = new byte[] { (byte)ControlCharacter.ACK };

        /// <summary>
        /// The NAK control character as a message.
        /// </summary>
        byte[] NAK = new byte[] { (byte)ControlCharacter.NAK };

        #endregion

        #region Properties

        /// <summary>
        /// Gets the timeout value being used in milliseconds.
        /// </summary>
        int _timeout { get { return _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000; } }

        /// <summary>
        /// Gets the terminal port baud rate being used.
        /// </summary>
        int _baudRate { get { return _settingsService.GetValueInt(SettingType.BaudRate); } }

        /// <summary>
        /// Gets the terminal port being used.
        /// </summary>
        string _port { get { return _settingsService.GetValueString(SettingType.SerialNumber); } }
        #endregion

        #region Initializers
        /// <summary>
        /// Initializes a new instance of the <see cref="NETSingapore.SerialDAL"/> class.
        /// </summary>
        /// <param name="ss">The <see cref="ISettingsService"/> instance to be used.</param>
        public SerialDAL(ISettingsService ss, PluginLogger pluginLogger)
        {
            // The settings service must be assigned first, because the port, baud rate and timeout
            // properties below read from it while the serial port is built.
            _settingsService = ss;
            _pluginLogger = pluginLogger;
            // Port name, baud rate and timeouts are read once here, so later changes to those
            // settings take effect only on a new instance; the timeout setting is in seconds and
            // becomes milliseconds, e.g. 30 gives 30000.
            _serialPort = new SerialPort(_port, _baudRate)
            {
                DataBits = 8,
                Parity = Parity.None,
                ReadTimeout = _timeout,
                StopBits = StopBits.One,
                WriteTimeout = _timeout
            };
        }
        #endregion
    }
}
