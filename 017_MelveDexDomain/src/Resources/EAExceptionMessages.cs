/*
 * Fixed English messages for terminal-side failures in connection, pairing, properties, updates,
 * card reading, and reader power and mode. Because each value is const, it is copied into every
 * assembly compiled against it, so a changed text only reaches those assemblies once they are
 * rebuilt.
 */
namespace MelveDex.Domain.Resources
{
    public static class EAExceptionMessages
    {
        public const string FailedToConnect = "Could not establish connection with the terminal";
        public const string FailedToDisconnect = "Could not close connection with the terminal";
        public const string ConnectionTimeout = "Connection to the terminal timed out";
        public const string ConnectionInterrupted = "Connection to the terminal was interrupted";
        public const string DevicePairingNeeded = "Terminal pairing is required";
        public const string DeviceIsBusy = "Terminal is busy";
        /// <summary>
        /// Same text as EFTExceptionMessages.PairException; the constants are separate, so changing
        /// one leaves the other as it is.
        /// </summary>
        public const string PairError = "Could not pair with the terminal";
        public const string UnpairError = "Could not unpair the terminal";
        public const string CommunicationFailure = "Could not communicate with the terminal";
        public const string NoHostContact = "Could not contact host";
        /// <summary>
        /// Same text as EFTExceptionMessages.UnexpectedResult, but an independent constant.
        /// </summary>
        public const string UnexpectedResult = "Unexpected result received";
        public const string TerminalBatteryLow = "Terminal battery too low";
        public const string ObsoleteTerminalVersion = "Obsolete terminal version";
        public const string PairingCodeMismatch = "Pairing code mismatch";
        public const string ConnectionStatusException = "Could not get connection status";
        public const string PairStatusException = "Could not get pair status";
        /// <summary>
        /// Property messages named for the get-all and set-one operations of IProperties.
        /// </summary>
        public const string GetPropertiesException = "Could not get terminal properties";
        public const string SetPropertiesException = "Could not set terminal properties";
        public const string Authentication = "Could not authenticate";
        public const string UpdateException = "Something whent wrong when updating the terminal";
        public const string CaptureCustomerDataException = "Could not capture customer data";
        public const string CardReadException = "Could not read card";
        /// <summary>
        /// Power and mode messages named for the PowerOn, PowerOff and SetMode calls of the barcode
        /// reader service.
        /// </summary>
        public const string PowerOffException = "Could not power off";
        public const string PowerOnException = "Could not power on";
        public const string SetModeException = "Could not Set Mode";
    }
}
