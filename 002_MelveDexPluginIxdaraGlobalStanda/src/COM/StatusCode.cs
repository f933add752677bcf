using FenleZo;
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    /// <summary>
    /// SDK result codes. Only Success is non-negative; ProcessTransactionResponse treats any other
    /// value as a failure.
    /// </summary>
    public enum StatusCode
    {
        Success = 0,                      // Sucess
        GeneralError = -1,                // Generic operation failure
        DeviceNotFound = -2,              // Target is not available for communication
        DeviceNotReady = -3,              // Target is not ready for communication
        DeviceConnectionFailed = -4,      // Failed to connect to Target
        DeviceConnectionLost = -5,        // Connection to the Target lost
        DeviceBusy = -6,                  // Target returned busy response
        DeviceWarning = -7,               // Target communication warning, operation may proceed
        DeviceError = -8,                 // Target communication error, operation must cease
        DeviceRejectedPairing = -9,       // Target rejected pairing request, operation must cease
        /// <summary>
        /// Mapped to an Approved result with no authorization status.
        /// </summary>
        NotAllowed = -10,                 // Command not allowed
        Cancelled = -11,                  // User Cancelled Operation
        Aborted = -12,                    // Device Cancelled Operation
        ReauthenticationRequired = -13,   // Pairing with target has been lost.  SDK will attempt to automatically reauthenticate with the device.
                                          // Standard apps should treat this the same as a lost session.
        ContactAcquirer = -14,            // Device anticptes the transaction cannot be finished off line. Store and forward enabled database entries can be furthur acted on once autorize is peformed
        /// <summary>
        /// The values skip from -14 to -20 and from -25 to -30. Any status without its own case in
        /// NotSuccessful is reported as a Decline.
        /// </summary>
        InvalidState = -20,               // Command not valid in the current state
        InvalidConfiguration = -21,       // Failed to validate the configuration.
        InvalidArguments = -22,           // Failed to validate the arguments.
        CommandInProgress = -23,          // Another command is already in progress
        UnsupportedCommand = -24,         // Command not supported on target platform
        CommandTimedOut = -25,            // Failed to receive command response
        ConfigurationRequired = -30,      // SDK must be configured to perform operation.  Call setConfiguration(...) before executing command
        MissingListener = -31,            // GXAPI interface has not been initialized.  Be sure to call initialize() before executing command
        ReceiptSupportRequired = -32,     // Connected VOS Payment App has receipt support but SDK is not configured to support receipt handling.
                                          // Receipt support must be declared in order to use these features.
    }
}
