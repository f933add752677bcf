/*
 * Holds the fixed status codes for a payment pushed to a device, from queued and sent through done
 * or canceled. Being const, each value is compiled into its callers, so a change needs those
 * callers rebuilt.
 */
namespace MelveDex.Plugin.RazorPay.Constants
{
    internal static class MessageCode
    {
        // RazorPay status messages
        public const string P2pDeviceReceived = "P2P_DEVICE_RECEIVED";
        public const string P2pStatusQueued = "P2P_STATUS_QUEUED";
        public const string P2pDeviceSent = "P2P_DEVICE_SENT";
        public const string P2pDeviceTxnDone = "P2P_DEVICE_TXN_DONE";
        public const string P2pDeviceCanceled = "P2P_DEVICE_CANCELED";
        /// <summary>
        /// Two separate codes mark a cancel from an external system, one with DEVICE and one with
        /// STATUS_IN, and a check for one does not match the other.
        /// </summary>
        public const string P2pDeviceCanceledFromExternalSystem = "P2P_DEVICE_CANCELED_FROM_EXTERNAL_SYSTEM";
        public const string P2pStatusInCanceledFromExternalSystem = "P2P_STATUS_IN_CANCELED_FROM_EXTERNAL_SYSTEM";
    }
}
