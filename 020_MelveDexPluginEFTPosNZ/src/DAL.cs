/*
 * Wraps one MelveDexTcpClient to carry the terminal's framed text messages, with the timeout, port
 * and address taken from the settings service. A caller connects, sends a request, reads the
 * answer with ReceivePollAsync for a poll reply or with ReceiveValidMessageAsync for a final
 * reply, then closes. Both readers loop on Receive and acknowledge each terminal message that is
 * not itself ACK or NAK. They return only on a reply they recognise or on a bare NUL.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveDex.Plugin.EFTPosNZ
{
    class DAL
    {
        private MelveDexTcpClient client;
        private readonly ISettingsService settingsService;
        /// <summary>
        /// These properties reread the settings on every access. The address and port are therefore
        /// taken when ConnectAsync runs.
        /// </summary>
        private int timeout => settingsService.GetValueInt(SettingType.TimeoutValue);
        private int port => settingsService.GetValueInt(SettingType.MainPort); 
        private string ip => settingsService.GetValueString(SettingType.IPAddress);
        private readonly PluginLogger _pluginLogger;

        public DAL(ISettingsService ss, PluginLogger pluginLogger)
        {
            this.settingsService = ss;
            this._pluginLogger = pluginLogger;
            // The timeout is read through the property above, so settingsService must already be
            // assigned. It is fixed here, so a later change to the timeout setting does not reach
            // this client.
            this.client = new MelveDexTcpClient(timeout, _pluginLogger.GetLogHandle());
        }

        public async Task SendAsync(string message)
        {
            await client.Send(message, false);
        }

        /// <summary>
        /// Any message with more than four comma-separated fields is taken as the poll reply. It is
        /// acknowledged and ends the loop, and the result is true only when field 3 is "80". ACK
        /// and NAK from the terminal get no answer and the loop reads again. Anything else is
        /// acknowledged and skipped.
        /// </summary>
        public async Task<bool> ReceivePollAsync()
        {
            while (true)
            {
                string response = await client.Receive();
                string[] responseArr = response.Split(',');
                // A bare NUL ends the poll instead of looping forever; a failed or timed-out read
                // throws in Receive.
                if (response.Equals(ControlCharacter.NUL.ToString()))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Corrupted data received: " + response);
                    return false;
                }
                else if (responseArr.Length > 4) // POL response. Returned true if Terminal is busy
                {
                    await client.Send(ControlCharacter.ACK.ToString());
                    return (responseArr[3] == "80");
                }
                else if (!response.Equals(ControlCharacter.NAK.ToString()) && !response.Equals(ControlCharacter.ACK.ToString()) && !response.Equals(ControlCharacter.NUL.ToString()))
                {
                    await client.Send(ControlCharacter.ACK.ToString());
                }

            }

        }
        /// <summary>
        /// Each read is split on STX, so every part lacks its leading STX, and the empty part
        /// before the first STX is skipped. The method returns the first part whose field 1 is SIG
        /// (with at least four fields) or a final type, still ending in its LRC character. A bare
        /// NUL gives null. Parts after the returned one in the same read are not processed.
        /// </summary>
        public async Task<string> ReceiveValidMessageAsync(EFTProgressUpdate progressUpdate = null)
        {
            while (true)
            {
                string[] messages = (await client.Receive()).Split(ControlCharacter.STX); // Sometimes terminal can send two messages in one. Ex. STX2 02 CSH,217,DSP,Receipts printed,STX3,784,ETX contains both ACTION COMPLETE 02 messages
                foreach (var response in messages)
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        string[] responseArr = response.Split(',');

                        // A part that fails the checksum is NAKed and dropped so the terminal
                        // resends it. NUL still falls through so that the NUL case below is
                        // reached.
                        if (!CheckLRC(response))
                        {
                            await client.Send(ControlCharacter.NAK.ToString());
                            if (!response.Equals(ControlCharacter.NUL.ToString()))
                            {
                                continue;
                            }
                        }

                        if (response.Equals(ControlCharacter.NUL.ToString()))
                        {
                            _pluginLogger.Log(LoggingLevel.ERROR, "Corrupted data received: " + response);
                            return null;
                        }
                        else if (responseArr.Length > 1)
                        {
                            if (responseArr[1] == "SIG" && responseArr.Length > 3) // Signature verification. 
                            {
                                await client.Send(ControlCharacter.ACK.ToString());
                                // Field 3, the signature prompt text, goes to the callback before
                                // the part is returned.
                                progressUpdate?.Invoke(responseArr[3]);
                                return response;
                            }
                            else if (responseArr[1] == "PUR" || responseArr[1] == "REF" || responseArr[1] == "SET" || responseArr[1] == "CSH" || responseArr[1] == "ERR" || responseArr[1] == "REP")
                            {
                                // FIN response
                                await client.Send(ControlCharacter.ACK.ToString(), true);
                                return response;
                            }
                        }
                        // A DSP part with a prompt in field 3 is reported and then falls through
                        // to the ACK below. The loop keeps reading until a final reply arrives.
                        if (responseArr.Length > 3 && responseArr[1] == "DSP" && progressUpdate != null)
                        {
                            var updateMessage = responseArr[3];
                            _pluginLogger.Log(LoggingLevel.TRACE, $"PublishProgressUpdate(): Message={updateMessage}");
                            progressUpdate?.Invoke(updateMessage);
                        }
                        
                        if (!response.Equals(ControlCharacter.NAK.ToString()) && !response.Equals(ControlCharacter.ACK.ToString()))
                        {
                            await client.Send(ControlCharacter.ACK.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats the last character as the LRC and compares it with CalculateLRC over everything
        /// before it. A part ending in ACK or NAK passes without a match. The caller never passes
        /// an empty string.
        /// </summary>
        private bool CheckLRC(string response)
        {
            char lrcCalculated = ControlCharacter.CalculateLRC(response.Substring(0, response.Length - 1));
            char lrc = response.Last();
            if (lrc.Equals(ControlCharacter.NAK) || lrc.Equals(ControlCharacter.ACK) || lrc == lrcCalculated)
            {
                return true;
            }
            return false;
        }
        public async Task ConnectAsync()
        {
            await client.Connect(ip, port);
        }

        public async Task CloseAsync()
        {
            await client.Close();
        }
    }
}
