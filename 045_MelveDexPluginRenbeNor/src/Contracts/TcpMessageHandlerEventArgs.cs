/*
 * Event data for one incoming DeviceRequest: the request is fixed at construction, and handlers
 * fill in the response and the two flags.
 */
using System;

namespace MelveDex.Plugin.RenbeNor.Contracts
{
    internal class TcpMessageHandlerEventArgs : EventArgs
    {
        public DeviceRequest MessageReceived { get; private set; }
        public DeviceResponse MessageResponse { get; set; }
        public bool SendResponseToTerminal { get; set; }
        public bool NeedCashierInput { get; set; }

        public TcpMessageHandlerEventArgs(DeviceRequest message)
        {
            MessageReceived = message;
        }
    }
}
