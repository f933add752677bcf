using System;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// Data Access Layer class that communicates to the terminal through TCP.
    /// </summary>
    class TCPDAL : IDAL
    {
        /// <summary>
        /// The ISettingService instance being used.
        /// </summary>
        ISettingsService _settingsService;

        /// <summary>
        /// The MelveDexTcpClient instance being used to created to communicate with the terminal.
        /// </summary>
        MelveDexTcpClient _client;

        /// <summary>
        /// The instance of <see cref="PluginLogger"/> to be used for logging.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Gets the Timeout value being used (in seconds).
        /// </summary>
        int _timeout { get { return _settingsService.GetValueInt(SettingType.TimeoutValue); } }

        /// <summary>
        /// Gets the port being used.
        /// </summary>
        int _port { get { return _settingsService.GetValueInt(SettingType.MainPort); } }

        /// <summary>
        /// Gets the IP Address being used.
        /// </summary>
        string _ip { get { return _settingsService.GetValueString(SettingType.IPAddress); } }

        byte[] ACK = new byte[] { (byte)ControlCharacter.ACK };

		/// <summary>
		/// Initializes a new instance of the <see cref="NETSingapore.TCPDAL"/> class.
		/// </summary>
		/// <param name="ss">The <see cref="ISettingsService"/> instance to be used.</param>
		public TCPDAL(ISettingsService ss, PluginLogger pluginLogger)
        {
            _settingsService = ss;
            _pluginLogger = pluginLogger;
            // The timeout is passed through in seconds, not converted to milliseconds as in the
            // serial path.
            _client = new MelveDexTcpClient(_timeout, pluginLogger.GetLogHandle());
        }

        /// <summary>
        /// Connect to the terminal
        /// </summary>
        /// <returns>async task</returns>
        public async Task ConnectAsync()
        {
            await _client.Connect(_ip, _port);
        }

        /// <summary>
        /// Closes the connection to the terminal.
        /// </summary>
        public async Task CloseAsync()
        {
            await _client.Close();
        }
        #region Public Methods

        /// <summary>
        /// Sends the specified message and receive poll from the terminal. This method usually called when communicating with the terminal
        /// for regular EAE Data.
        /// </summary>
        /// <returns>The data received from the terminal.</returns>
        /// <param name="message">The message to be sent to the terminal.</param>
        public async Task<byte[]> SendAndReceivePollAsync(byte[] message)
        {
            int sendCounter = 0;
            byte[] response;
            do
            {
                // Flushing before each send pushes out any pending write before the message goes
                // out again.
                await _client.GetStream().FlushAsync();
                await _client.Send(message);
                response = await _client.ReceiveBytes(string.Empty);


                // Received ACK
                if (Encoding.ASCII.GetString(response) == ControlCharacter.ACK.ToString())
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Received ACK");
                    // After an ACK, the actual response is read as a separate receive.
                    response = await _client.ReceiveBytes(string.Empty);
                    break;
                }

                // Received NAK
                if (Encoding.ASCII.GetString(response) == ControlCharacter.NAK.ToString())
                {
                    // Checked before incrementing, so up to three resends are made and the fourth
                    // NAK throws.
                    if (sendCounter >= 3)
                    {
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                    }

                    _pluginLogger.Log(LoggingLevel.ERROR, $"Received NAK. Re-sending message. Retry attempts: {sendCounter}");
                    sendCounter++;
                }
                else
                {
                    // Any reply that is neither ACK nor NAK is taken as the response itself.
                    break;
                }

            } while (true);


            // The reply is acknowledged only when the outgoing message begins with STX or NAK.
            if ((message[0] == ControlCharacter.STX) || (message[0] == ControlCharacter.NAK))
            {
                await _client.Send(ACK);
                _pluginLogger.Log(LoggingLevel.ERROR, "Sent ACK");
            }

            return response;
        }


        #endregion

    }
}
