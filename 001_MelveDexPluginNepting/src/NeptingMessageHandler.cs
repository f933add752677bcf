/*
 * Manages native Nepting messages for Dal: it creates them, sends requests, polls a response
 * message until a reply of interest arrives, and frees them. Send and free results of zero or
 * below are logged and raised as exceptions, as are negative receive results. The poll wait comes
 * from the TimeoutValue setting, which is read again on every pass.
 */
using System;
using System.Runtime.InteropServices;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nepting
{
    internal class NeptingMessageHandler : INeptingMessageHandler
    {
        IPluginLogger _pluginLogger;
        INeptingSDK _neptingSDK;
        ISettingsService _settingsService;
        public NeptingMessageHandler(IPluginLogger pluginLogger, INeptingSDK neptingSDK, ISettingsService settingService)
        {
            _pluginLogger = pluginLogger;
            _neptingSDK = neptingSDK;
            _settingsService = settingService;
        }
        /// <summary>
        /// Create the message and return the address
        /// </summary>
        /// <returns></returns>
        public IntPtr CreateMessage()
        {
            // The pointer is returned unchecked; Dal tests it against IntPtr.Zero before releasing
            // it.
            return _neptingSDK.CreateNepMessage();
        }
        /// <summary>
        /// Send the request message.
        /// </summary>
        /// <param name="messageToSend"></param>
        /// <exception cref="EAException"></exception>
        public void SendRequest(IntPtr messageToSend)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Sending Request to Nepting.");
            // Only positive results count as sent; zero or below throws CommunicationFailure.
            int result = _neptingSDK.SendNepMessage(messageToSend);
            if (result <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not communicate with the terminal Send status is :" + result.ToString());
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
            }
        }
        /// <summary>
        /// Check the response is recieved or not continiously
        /// </summary>
        /// <param name="receptionMessage"></param>
        /// <returns></returns>
        /// <exception cref="EAException"></exception>
        public bool CheckResponseIsReceived(IntPtr receptionMessage)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Retrieveing Nepting response status.");
            // Nothing here limits the number of polls. The loop ends only on a PosResponse or
            // EftRequest, or when a negative receive result throws.
            while (true)
            {
                // Each poll waits TimeoutValue × 100 ms, so 30 gives 3000 ms. A result of 0 means
                // nothing arrived yet and the loop polls again.
                int result = _neptingSDK.ReceiveNepMessage(receptionMessage, (uint)(_settingsService.GetValueInt(SettingType.TimeoutValue) * 100));
                if (result != 0)
                {
                    if (result < 0)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Could not communicate with the terminal Receive Status is :" + result.ToString());
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                    }

                    // A missing MESSAGE_NAME field or any other name keeps polling. The comparison
                    // is case-sensitive, so "posresponse" would not match.
                    IntPtr typeValue = _neptingSDK.GetNepField(receptionMessage, "MESSAGE_NAME");

                    if (typeValue != IntPtr.Zero &&
                    (string.Compare(Marshal.PtrToStringAnsi(typeValue), "PosResponse") == 0 || string.Compare(Marshal.PtrToStringAnsi(typeValue), "EftRequest") == 0))
                        break;
                }
            }
            // Always true when reached; failures surface as exceptions instead.
            return true;
        }
        /// <summary>
        /// Release the process.
        /// </summary>
        /// <param name="address"></param>
        /// <exception cref="EFTException"></exception>
        public void ReleaseMessage(IntPtr address)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Release the Message.");
            // A result of 0 or below throws. Inside Dal's finally blocks, that skips the remaining
            // release and the Close call.
            int result = _neptingSDK.FreeNepMessage(address);
            if (result <= 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Failed to release the message. Release status is :" + result.ToString());
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "Failed to release the message.");
            }
        }
    }
}
