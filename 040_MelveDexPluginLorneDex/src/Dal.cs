/*
 * Connects to a terminal at the configured address through MelveDexTcpClient, sends text, and
 * reads replies until one is usable. Address and port are re-read from settings on each access,
 * while the timeout is fixed when the client is built. ConnectAsync must run before sending or
 * receiving.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    internal class DAL
    {
        private readonly ISettingsService _settingsService;
        private readonly MelveDexTcpClient _client;
        private readonly PluginLogger _pluginLogger;

        private int timeout => _settingsService.GetValueInt(SettingType.TimeoutValue);
        private int port => _settingsService.GetValueInt(SettingType.MainPort);
        private string ip => _settingsService.GetValueString(SettingType.IPAddress);
        public int ReceiptLineWidth => _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
        public DAL(ISettingsService ss, PluginLogger pluginLogger)
        {
            _settingsService = ss;
            _pluginLogger = pluginLogger;
            // The timeout is read here only once, so later changes to the setting do not reach
            // this client.
            _client = new MelveDexTcpClient(timeout, pluginLogger.GetLogHandle());
        }

        public async Task ConnectAsync()
        {
            await _client.Connect(ip, port);
        }

        public async Task Close()
        {
            await _client.Close();
        }
        public async Task SendAsync(string message)
        {
            await _client.Send(message, false);
        }

        /// <summary>
        /// Returns false when the reply is a lone NUL character. Otherwise it keeps reading until a
        /// reply splits into more than four semicolon fields, answers that reply with a bare ACK
        /// character, and returns whether its fourth field equals "80".
        /// </summary>
        public async Task<bool> ReceivePollAsync()
        {
            while (true)
            {
                var response = await _client.Receive();

                string[] rawResponse = response.Split(';');

                if (response.Equals(ControlCharacter.NUL.ToString()))
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Corrupted data received: " + response);
                    return false;
                }
                else if (rawResponse.Length > 4)
                {
                    await _client.Send(ControlCharacter.ACK.ToString(), false);
                    return (rawResponse[3] == "80") ? true : false;
                }
                else if (response.Equals(ControlCharacter.NAK.ToString()))
                {
                    //no response received by the POS because was corrupted on transmission
                }
                else if (response.Equals(ControlCharacter.ACK.ToString()))
                {
                    //Response received by the POS, No response to display
                }
                else
                {
                    // Any other reply is answered with the text ACK framed by STX and ETX, and the
                    // loop reads again.
                    await _client.Send(ControlCharacter.STX.ToString() +
                        "ACK" + ControlCharacter.ETX.ToString(), false);
                }

            }
        }

        /// <summary>
        /// Returns null on a lone NUL. Otherwise it collects replies whose first field is "198" as
        /// the receipt, then acknowledges the first other reply and stores it as
        /// TransactionResponse.
        /// </summary>
        public async Task<RawResponse> ReceiveValidMessageAsync()
        {
            RawResponse rawResponse = new RawResponse();

            string response;
            while (true)
            {
                response = RemoveControlCharacters(await _client.Receive());
                string[] rawMessage = response.Split(';');

                if (response.Equals(ControlCharacter.NUL.ToString()) || rawMessage.Length == 0)
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Corrupted data received: " + response);
                    return null;
                }
                else if (rawMessage[0] == "198")
                {
                    //EFT receipt
                    rawResponse.Receipt = response;
                    // A later "198" reply overwrites the stored receipt; each one is answered with
                    // ACK_DCC and reading continues.
                    await _client.Send(ControlCharacter.STX.ToString() +
                        "ACK_DCC" + ControlCharacter.ETX.ToString(), false);
                }
                else
                {
                    break;
                }
            }

            await _client.Send(ControlCharacter.STX.ToString() +
                        "ACK" + ControlCharacter.ETX.ToString(), false);

            rawResponse.TransactionResponse = response;

            return rawResponse;
        }

        /// <summary>
        /// Strips STX, ETX, ENQ, NAK and ACK but keeps NUL, so the NUL check in
        /// ReceiveValidMessageAsync can still see it; for example STX + "198;x" + ETX becomes
        /// "198;x".
        /// </summary>
        private static string RemoveControlCharacters(string str)
        {
            var controlCharacters = new System.Collections.Generic.List<char>();

            controlCharacters.Add(ControlCharacter.STX);
            controlCharacters.Add(ControlCharacter.ETX);
            controlCharacters.Add(ControlCharacter.ENQ);
            controlCharacters.Add(ControlCharacter.NAK);
            controlCharacters.Add(ControlCharacter.ACK);

            foreach (char character in controlCharacters)
            {
                str = str.Replace(character.ToString(), string.Empty);
            }

            return str;
        }
    }
}
